/*
 * Typed integer identifiers: Create hands out rising values from a counter kept separately for
 * each closed type T, so Id<A> and Id<B> count on their own, and Value 0 marks Empty. Equality,
 * ordering and hashing all use only Value.
 */
using System;

namespace Geometry
{
    public struct Id<T> : IComparable<Id<T>>, IEquatable<Id<T>> where T : class
    {
        public readonly int Value;
        private Id(int v) { this.Value = v; }
        private Id(bool empty) { Value = 0; }
        public static readonly Id<T> Empty = new Id<T>(true);
        private static int lastValue;
        private static readonly Object syncRoot = new Object();

        public static Id<T> Create()
        {
            // Interlocked.Increment gives concurrent callers distinct values, and the first value
            // is 1, leaving 0 for Empty.
            int id = System.Threading.Interlocked.Increment(ref lastValue);
            if (id >= int.MaxValue)
                throw new System.ApplicationException("Id limit reached for Id<" + typeof(T).ToString() + ">");

            return new Id<T>(id);
        }

        public override int GetHashCode() { return Value.GetHashCode(); }
        public override string ToString() { return Value.ToString(); }
        public int CompareTo(Id<T> other)
        {
            int otherValue = other.Value;
            if (Value < otherValue) return -1;
            if (Value > otherValue) return 1;
            return 0;
        }
        public bool Equals(Id<T> other) { return Value == other.Value; }

        /// <summary>
        /// default(Id&lt;T&gt;) also has Value 0, so it reads as empty just like Empty.
        /// </summary>
        public bool HasValue { get { return Value != 0; } }
        public void ThrowIfEmpty() { if (!HasValue) throw new System.InvalidOperationException(); }

        public static bool operator ==(Id<T> a, Id<T> b) { return a.Value == b.Value; }
        public static bool operator !=(Id<T> a, Id<T> b) { return a.Value != b.Value; }
    }
}
