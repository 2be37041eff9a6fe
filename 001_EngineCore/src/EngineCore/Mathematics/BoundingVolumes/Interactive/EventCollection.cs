using System;
using System.Collections.Generic;
using System.Linq;

namespace Geometry
{
    public class NamedActionCollection<A,T1,T2>
    {
        Dictionary<T1, GroupBucket> eventsMap = new Dictionary<T1, GroupBucket>();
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

        public void AddAction(NamedAction<A,T1,T2> temp)
        {
            if (ids.ContainsKey(temp.Key))
            {
                throw new ArgumentException("Action Id already exists in this named action collection.");
            }
            ids.Add(temp.Key, temp);
            GroupBucket dic;
            if (!eventsMap.TryGetValue(temp.Group, out dic))
            {
                dic = new GroupBucket();
                eventsMap.Add(temp.Group, dic);
            }
            dic.AddAction(temp);
        }

        public NamedAction<A, T1, T2> FindAction( A id)
        {
            NamedAction<A, T1, T2> tmp;
            if (ids.TryGetValue(id, out tmp))
            {
                return tmp;
            }
            return null;
        }

        public void RemoveAction( NamedAction<A, T1, T2> temp)
        {
            ids.Remove(temp.Key);
            GroupBucket d = eventsMap[temp.Group];
            d.RemoveAction(temp);
            if (d.Count == 0)
            {
                eventsMap.Remove(temp.Group);
            }
        }

        public void Publish(A key, T2 library, Object sender)
        {
            ids[key].Raise(library, sender);
        }


        public NamedAction<A,T1,T2>[][] GetCombinations(T1[] names)
        {
            if (eventsMap == null)
            {
                return null;
            }

            int count = 1;
            GroupBucket[] tmp;
            int j = 0;
            if (names == null)
            {
                tmp = new GroupBucket[eventsMap.Count];
                foreach (KeyValuePair<T1, NamedActionCollection<A, T1, T2>.GroupBucket> pair in eventsMap)
                {
                    tmp[j++] = pair.Value;
                    count *= (1 + pair.Value.Count);
                }
            }
            else
            {
                int i = 0;
                while (j < names.Length)
                {
                    if (eventsMap.ContainsKey(names[j]))
                    {
                        i++;
                    }
                    j++;
                }
                tmp = new GroupBucket[i];
                i = 0;
                j = 0;
                while (j < names.Length)
                {
                    T1 tmpName = names[j];
                    if (eventsMap.ContainsKey(tmpName))
                    {
                        GroupBucket dic = eventsMap[tmpName];
                        tmp[i++] = dic;
                        count *= (1 + dic.Count);
                    }
                    j++;
                }
            }




            NamedAction<A, T1, T2>[][] result = new NamedAction<A, T1, T2>[count][];

            int m = 0;

            while (m < count)
            {
                result[m++] = new NamedAction<A, T1, T2>[tmp.Length];
            }
            for (int x = 0; x < tmp.Length; x++)
            {
                Dictionary<A, NamedAction<A, T1, T2>>.Enumerator enumerator = tmp[x].GetEnumerator();

                int skipCounter = 1;

                if (x + 1 < tmp.Length)
                {
                    for (int i = x + 1; i < tmp.Length; i++)
                    {
                        skipCounter *= (tmp[i].Count + 1);
                    }
                }

                int skip = skipCounter;
                int pos = 0;
                NamedAction<A, T1, T2> tmpAction = null;
                while (pos < count)
                {

                    result[pos][x] = tmpAction;

                    if (--skip <= 0)
                    {
                        ++pos;
                        skip = skipCounter;
                        if (enumerator.MoveNext())
                        {
                            tmpAction = enumerator.Current.Value;
                        }
                        else
                        {
                            enumerator = tmp[x].GetEnumerator();
                            tmpAction = null;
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
            public void AddAction(NamedAction<A, T1, T2> t)
            {
                base.Add(t.Key, t);
            }

            public void RemoveAction(NamedAction<A, T1, T2> t)
            {
                base.Remove(t.Key);
            }
        }
    }
}
