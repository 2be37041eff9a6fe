/*
 * Represents a point in time as an unsigned 64-bit tick count and pairs it with the signed
 * TickInterval. Adding or subtracting an interval yields a Tick, subtracting two Ticks yields an
 * interval, and % gives the remainder as an interval. Comparison, equality and hashing all read
 * the raw count.
 */
using System;
using System.Text;

namespace Geometry
{
	public struct Tick : IComparable<Tick>, IEquatable<Tick>
	{
		private ulong ticks;
		public static readonly Tick Zero = new Tick(0uL);
        public Tick(ulong value)
        {
            this.ticks = value;
        }

		public ulong Value
		{
			get
			{
				return this.ticks;
			}
			set
			{
				this.ticks = value;
			}
		}

		public static Tick operator -(Tick a, TickInterval interval)
		{
			Tick result;
			// The interval is cast to ulong, so a negative interval wraps and, in the default
			// unchecked context, ends up adding its magnitude; for example 10 minus an interval of
			// -3 gives 13.
			result.ticks = a.Value - (ulong)interval.Value;
			return result;
		}

		public static Tick operator +(Tick a, TickInterval interval)
		{
			Tick result;
			result.ticks = a.Value + (ulong)interval.Value;
			return result;
		}

		public static Tick operator +(TickInterval a, Tick b)
		{
			Tick result;
			result.ticks = (ulong)a.Value + b.Value;
			return result;
		}

		public static Tick operator ++(Tick a)
		{
			a.ticks += 1uL;
			return a;
		}

		public static TickInterval operator -(Tick a, Tick b)
		{
			// The unsigned difference is reinterpreted as long: 3 - 5 wraps to 2^64 - 2, which
			// casts back to -2.
			return new TickInterval((long)(a.Value - b.Value));
		}

		public static bool operator ==(Tick a, Tick b)
		{
			return a.ticks == b.ticks;
		}

		public static bool operator !=(Tick a, Tick b)
		{
			return a.ticks != b.ticks;
		}

		public static bool operator <=(Tick a, Tick b)
		{
			return a.ticks <= b.ticks;
		}

		public static bool operator >=(Tick a, Tick b)
		{
			return a.ticks >= b.ticks;
		}

		public static bool operator <(Tick a, Tick b)
		{
			return a.ticks < b.ticks;
		}

		public static bool operator >(Tick a, Tick b)
		{
			return a.ticks > b.ticks;
		}

		public static TickInterval operator %(Tick a, TickInterval b)
		{
			// The remainder is truncated to uint before conversion; a zero interval throws
			// DivideByZeroException.
			return (TickInterval)((uint)(a.Value % (ulong)b.Value));
		}

		public bool IsMultipleOf(TickInterval interval)
		{
			// For example, tick 10 with interval 5 leaves remainder 0, so the result is true.
			return (this % interval) == (TickInterval)0u;
		}

		public bool Equals(Tick other)
		{
			return this.ticks == other.ticks;
		}

		public int CompareTo(Tick other)
		{
			if (this.ticks < other.ticks)
			{
				return -1;
			}
			if (this.ticks > other.ticks)
			{
				return 1;
			}
			return 0;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is Tick))
			{
				return false;
			}
			return this.Equals((Tick)obj);
		}

		public override int GetHashCode()
		{
			// Uses only the low 32 bits of the count.
			return (int)this.ticks;
		}

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendFormat("Tick={0}", new object[]
			{
				this.ticks
			});
			return stringBuilder.ToString();
		}

		public static implicit operator ulong(Tick a)
        {
            return a.ticks;
		}
	}
}
