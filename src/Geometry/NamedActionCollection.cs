/*
 * Indexes named actions two ways: by unique key, for lookup, publishing and removal, and by group,
 * for listing and combining. AddAction and RemoveAction update both maps together, so an action
 * found by key also sits in its group's bucket, and a group entry exists only while it holds
 * actions. GetCombinations reads the buckets to list every way to pick at most one action from
 * each chosen group.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Geometry
{
    public class NamedActionCollection<A,T1,T2>
    {
        /// <summary>
        /// Maps each group to a bucket of its actions. A bucket is created for the first action of
        /// its group and dropped when its last action is removed.
        /// </summary>
        Dictionary<T1, GroupBucket> eventsMap = new Dictionary<T1, GroupBucket>();
        /// <summary>
        /// Maps each key to its action across all groups. Only this map decides whether a key is
        /// already taken.
        /// </summary>
        Dictionary<A, NamedAction<A, T1, T2>> ids = new Dictionary<A, NamedAction<A, T1, T2>>();

        public NamedActionCollection()
        {
        }

        public IEnumerable<KeyValuePair<A, NamedAction<A, T1, T2>>> Actions
        {
            get { return ids; }
        }

        public IEnumerable<KeyValuePair<T1, IEnumerable<KeyValuePair<A, NamedAction<A, T1, T2>>>>> Groups
        {
            get { return eventsMap.Select(p => new KeyValuePair<T1, IEnumerable<KeyValuePair<A, NamedAction<A, T1, T2>>>>(p.Key, p.Value)); }
        }

        public int Count
        {
            get { return ids.Count; }
        }

        public void AddAction(NamedAction<A,T1,T2> action)
        {
            if (ids.ContainsKey(action.Key))
            {
                // The duplicate check runs before either map changes, so a rejected action leaves
                // the collection as it was.
                throw new ArgumentException("Action Id already exists in this named action collection.");
            }
            ids.Add(action.Key, action);
            GroupBucket bucket;
            if (!eventsMap.TryGetValue(action.Group, out bucket))
            {
                bucket = new GroupBucket();
                eventsMap.Add(action.Group, bucket);
            }
            bucket.AddAction(action);
        }

        public NamedAction<A, T1, T2> FindAction( A id)
        {
            NamedAction<A, T1, T2> action;
            if (ids.TryGetValue(id, out action))
            {
                return action;
            }
            return null;
        }

        public void RemoveAction( NamedAction<A, T1, T2> action)
        {
            ids.Remove(action.Key);
            GroupBucket bucket = eventsMap[action.Group];
            bucket.RemoveAction(action);
            // Dropping an emptied bucket keeps groups with no actions out of Groups and
            // GetCombinations.
            if (bucket.Count == 0)
            {
                eventsMap.Remove(action.Group);
            }
        }

        public void Publish(A key, T2 subscriber, Object sender)
        {
            // Throws KeyNotFoundException for an unknown key. A known action with no handlers does
            // nothing.
            ids[key].Raise(subscriber, sender);
        }


        /// <summary>
        /// Returns one row per combination and one column per selected group. Each cell holds an
        /// action of that group, or null when the group is left out. A null names array selects
        /// every group, and names with no group are skipped.
        /// </summary>
        public NamedAction<A,T1,T2>[][] GetCombinations(T1[] names)
        {
            if (eventsMap == null)
            {
                return null;
            }

            int count = 1;
            GroupBucket[] buckets;
            int j = 0;
            if (names == null)
            {
                buckets = new GroupBucket[eventsMap.Count];
                foreach (KeyValuePair<T1, NamedActionCollection<A, T1, T2>.GroupBucket> pair in eventsMap)
                {
                    buckets[j++] = pair.Value;
                    count *= (1 + pair.Value.Count);
                }
            }
            else
            {
                // The first pass counts matching names so the bucket array can be sized. The
                // second pass fills it in the order of names.
                int i = 0;
                while (j < names.Length)
                {
                    if (eventsMap.ContainsKey(names[j]))
                    {
                        i++;
                    }
                    j++;
                }
                buckets = new GroupBucket[i];
                i = 0;
                j = 0;
                while (j < names.Length)
                {
                    T1 name = names[j];
                    if (eventsMap.ContainsKey(name))
                    {
                        GroupBucket bucket = eventsMap[name];
                        buckets[i++] = bucket;
                        count *= (1 + bucket.Count);
                    }
                    j++;
                }
            }




            // Count is the product of one plus each bucket size, where the extra choice means
            // none. An empty selection gives one row with no columns.
            NamedAction<A, T1, T2>[][] result = new NamedAction<A, T1, T2>[count][];

            int m = 0;

            while (m < count)
            {
                result[m++] = new NamedAction<A, T1, T2>[buckets.Length];
            }
            for (int x = 0; x < buckets.Length; x++)
            {
                Dictionary<A, NamedAction<A, T1, T2>>.Enumerator enumerator = buckets[x].GetEnumerator();

                // Columns count like mixed-radix digits. skipCounter is the product of (size + 1)
                // over the later columns, so each choice in column x repeats for that many rows.
                // With groups (a, b) and (c), the rows are (null,null), (null,c), (a,null), (a,c),
                // (b,null), (b,c).
                int skipCounter = 1;

                if (x + 1 < buckets.Length)
                {
                    for (int i = x + 1; i < buckets.Length; i++)
                    {
                        skipCounter *= (buckets[i].Count + 1);
                    }
                }

                int skip = skipCounter;
                int pos = 0;
                NamedAction<A, T1, T2> action = null;
                while (pos < count)
                {

                    result[pos][x] = action;

                    if (--skip <= 0)
                    {
                        ++pos;
                        skip = skipCounter;
                        if (enumerator.MoveNext())
                        {
                            action = enumerator.Current.Value;
                        }
                        else
                        {
                            // Restarting the enumerator puts null first in the next cycle. Order
                            // within a group follows the bucket's enumeration order.
                            enumerator = buckets[x].GetEnumerator();
                            action = null;
                        }

                    }
                    else
                    {
                        ++pos;
                    }
                }
            }

            return result;

        }

        private sealed class GroupBucket : Dictionary<A, NamedAction<A, T1, T2>>
        {
            public void AddAction(NamedAction<A, T1, T2> action)
            {
                base.Add(action.Key, action);
            }

            public void RemoveAction(NamedAction<A, T1, T2> action)
            {
                base.Remove(action.Key);
            }
        }
    }
}
