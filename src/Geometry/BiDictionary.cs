/*
 * Keeps a one-to-one mapping by holding a forward and a reverse dictionary that every setter and
 * remover updates together, so each value maps back to exactly one key.
 */
using System;
using System.Collections.Generic;

namespace Geometry
{
    public sealed class BiDictionary<TFirst, TSecond>
	{
		/// <summary>
		/// For each pair (a, b), firstToSecond[a] is b and secondToFirst[b] is a.
		/// </summary>
		private Dictionary<TFirst, TSecond> firstToSecond = new Dictionary<TFirst, TSecond>();
		private Dictionary<TSecond, TFirst> secondToFirst = new Dictionary<TSecond, TFirst>();
        public TSecond this[TFirst key]
        {
            get
            {
                return this.firstToSecond[key];
            }

            set
            {
                // This check runs before the old pair is removed, so assigning a key the value it
                // already has also throws.
                if (this.secondToFirst.ContainsKey(value))
                {
                    throw new ArgumentException("Value already exists in Dictionary B");
                }
                // Removing the old pair drops its reverse entry; without this, the old value would
                // still point back to key.
                if (this.Contains(key)) this.Remove(key);
                this.secondToFirst[value] = key;
                this.firstToSecond[key] = value;
            }
        }

        public TFirst this[TSecond key]
        {
            get
            {
                return this.secondToFirst[key];
            }

            set
            {
                if (this.firstToSecond.ContainsKey(value))
                {
                    throw new ArgumentException("Value already exists in Dictionary A");
                }
                if (this.ContainsSecond(key)) this.RemoveSecond(key);
                this.firstToSecond[value] = key;
                this.secondToFirst[key] = value;
            }
        }

        public bool Contains(TFirst key)
        {
            return this.firstToSecond.ContainsKey(key);
        }

        public bool ContainsSecond(TSecond key)
        {
            return this.secondToFirst.ContainsKey(key);
        }

        public bool TryGetValue(TFirst key, out TSecond value)
        {
            return this.firstToSecond.TryGetValue(key, out value);
        }

        public bool TryGetFirst(TSecond key, out TFirst value)
        {
            return this.secondToFirst.TryGetValue(key, out value);
        }

        /// <summary>
        /// Reads the value before removing the forward entry; an absent key throws
        /// KeyNotFoundException before either dictionary changes.
        /// </summary>
        public void Remove(TFirst key)
        {
            this.secondToFirst.Remove(this.firstToSecond[key]);
            this.firstToSecond.Remove(key);
        }

        public void RemoveSecond(TSecond key)
        {
            this.firstToSecond.Remove(this.secondToFirst[key]);
            this.secondToFirst.Remove(key);
        }
    }
}
