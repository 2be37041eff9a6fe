/*
 * Keeps distinct items as keys of a Dictionary<T,bool> and offers set algebra in two forms:
 * in-place methods that change this set, and operators +, -, * and ^ that build a fresh ItemSet
 * and leave both operands unchanged. IntersectWith and SymmetricExceptWith compute the operator
 * result and then adopt its dictionary. Comparison operators test subset and superset, and Equals
 * tests for the same members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Geometry
{
    public class ItemSet<T> : IEnumerable<T>, IEquatable<ItemSet<T>>
    {
        /// <summary>
        /// Only the keys matter; every write stores true and the bool is never read.
        /// </summary>
        private Dictionary<T, bool> hashMap;

        public ItemSet()
        {
            hashMap = new Dictionary<T, bool>();
        }
        public ItemSet(ItemSet<T> other)
        {
            // Copies the other set's entries, so later changes to either set leave the other
            // unchanged.
            hashMap = new Dictionary<T, bool>(other.hashMap);
        }
        public ItemSet(IEnumerable<T> items)
        {
            hashMap = new Dictionary<T, bool>();

            // Duplicates in items collapse to one entry, since assigning an existing key just
            // overwrites it.
            foreach (var i in items)
                hashMap[i] = true;
        }

        public int Count
        {
            get { return hashMap.Count; }
        }

        public void Clear()
        {
            hashMap.Clear();
        }

        public bool Contains(T item)
        {
            return hashMap.ContainsKey(item);
        }

        public void Add(T item)
        {
            // Indexer assignment makes adding an existing item a no-op rather than an error,
            // unlike Dictionary.Add; a null item throws as a null key.
            hashMap[item] = true;
        }

        public void UnionWith(IEnumerable<T> items)
        {
            foreach (var i in items)
                hashMap[i] = true;
        }

        public static ItemSet<T> operator +(ItemSet<T> a, ItemSet<T> b)
        {
            ItemSet<T> c = new ItemSet<T>(a);
            c.UnionWith(b);
            return c;
        }

        public bool Remove(T item)
        {
            return hashMap.Remove(item);
        }

        public void ExceptWith(IEnumerable<T> items)
        {
            foreach (var i in items)
                if (hashMap.ContainsKey(i))
                    hashMap.Remove(i);
        }

        public T[] ToArray()
        {
            return hashMap.Keys.ToArray();
        }

        public void AddRange(IEnumerable<T> items)
        {
            UnionWith(items);
        }

        public IEnumerator<T> EnumerateKeys()
        {
            return hashMap.Keys.GetEnumerator();
        }

        /// <summary>
        /// Difference keeps the items of a that are not in b, e.g. {1,2,3} - {2} gives {1,3}.
        /// </summary>
        public static ItemSet<T> operator -(ItemSet<T> a, ItemSet<T> b)
        {
            ItemSet<T> c = new ItemSet<T>();
            using (IEnumerator<T> i = a.EnumerateKeys())
                while (i.MoveNext())
                    if (!b.Contains(i.Current))
                        c.Add(i.Current);

            return c;
        }

        public void IntersectWith(ItemSet<T> other)
        {
            // The intersection is built as a new set and its dictionary replaces this one, so
            // nothing is removed in place.
            var b = this * other;
            this.hashMap = b.hashMap;
        }

        public static ItemSet<T> operator *(ItemSet<T> a, ItemSet<T> b)
        {
            ItemSet<T> c = new ItemSet<T>();

            ItemSet<T> smaller, bigger;
            // Iterates the smaller set and probes the bigger, so cost follows the smaller count;
            // with counts 3 and 1000 only 3 lookups happen.
            if (a.hashMap.Count > b.hashMap.Count)
            {
                smaller = b;
                bigger = a;
            }
            else
            {
                smaller = a;
                bigger = b;
            }

            using (IEnumerator<T> i = smaller.EnumerateKeys())
                while (i.MoveNext())
                    if (bigger.Contains(i.Current))
                        c.Add(i.Current);

            return c;
        }

        public void SymmetricExceptWith(ItemSet<T> other)
        {
            var b = this ^ other;
            this.hashMap = b.hashMap;
        }

        /// <summary>
        /// Symmetric difference in two passes, a's items missing from b and then b's missing from
        /// a; {1,2} ^ {2,3} gives {1,3}.
        /// </summary>
        public static ItemSet<T> operator ^(ItemSet<T> a, ItemSet<T> b)
        {
            ItemSet<T> c = new ItemSet<T>();

            using (IEnumerator<T> i = a.EnumerateKeys())
                while (i.MoveNext())
                    if (!b.Contains(i.Current))
                        c.Add(i.Current);

            using (IEnumerator<T> i = b.EnumerateKeys())
                while (i.MoveNext())
                    if (!a.Contains(i.Current))
                        c.Add(i.Current);

            return c;
        }

        /// <summary>
        /// Proper subset: the count check first rejects an a that is as large as b or larger, then
        /// each item of a must be in b; {1} &lt; {1,2} is true, {1,2} &lt; {1,2} is false.
        /// </summary>
        public static bool operator <(ItemSet<T> a, ItemSet<T> b)
        {
            if (a.Count >= b.Count)
                return false;

            using (IEnumerator<T> i = a.EnumerateKeys())
                while (i.MoveNext())
                    if (!b.Contains(i.Current))
                        return false;

            return true;
        }

        public static bool operator <=(ItemSet<T> a, ItemSet<T> b)
        {
            if (a.Count > b.Count)
                return false;

            using (IEnumerator<T> i = a.EnumerateKeys())
                while (i.MoveNext())
                    if (!b.Contains(i.Current))
                        return false;

            return true;
        }

        /// <summary>
        /// The superset operators swap operands and reuse the subset tests.
        /// </summary>
        public static bool operator >(ItemSet<T> a, ItemSet<T> b)
        {
            return b < a;
        }
        public static bool operator >=(ItemSet<T> a, ItemSet<T> b)
        {
            return b <= a;
        }

        /// <summary>
        /// Equal counts plus every item of other found here mean both sets hold the same items; a
        /// null other throws when its Count is read.
        /// </summary>
        public bool Equals(ItemSet<T> other)
        {
            if (Count != other.Count)
                return false;

            using (IEnumerator<T> i = other.EnumerateKeys())
                while (i.MoveNext())
                    if (!Contains(i.Current))
                        return false;

            return true;
        }

        /// <summary>
        /// Both enumerator implementations hand the dictionary to KeyEnumerator&lt;T,bool&gt;
        /// rather than using Keys directly as EnumerateKeys does.
        /// </summary>
        System.Collections.Generic.IEnumerator<T> System.Collections.Generic.IEnumerable<T>.GetEnumerator()
        {
            return new KeyEnumerator<T, bool>(hashMap);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new KeyEnumerator<T, bool>(hashMap);
        }
    }
}
