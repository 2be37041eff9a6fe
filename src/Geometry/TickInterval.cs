/*
 * Represents a signed 64-bit span of ticks used with Tick. It offers arithmetic, ordering and
 * equality on the raw count, random spans drawn from one static generator, and implicit widening
 * to long, float and double plus an implicit conversion from uint.
 */
using System;
using System.Text;

namespace Geometry
{
	public struct TickInterval : IComparable<TickInterval>, IEquatable<TickInterval>
	{
        public static readonly TickInterval Zero = new TickInterval(0L);
        public static readonly TickInterval One = new TickInterval(1L);
		private long ticks;
        /// <summary>
        /// Fixed seed 0 and one shared instance, so the sequence of random spans repeats from run
        /// to run for the same order of calls.
        /// </summary>
        private static Random random = new Random(0);

		public TickInterval(long value)
		{
			this.ticks = value;
		}

		public TickInterval(ulong value)
		{
			// Rejects values above long.MaxValue before the cast, which would otherwise turn them
			// negative.
			Guard.Require(value <= long.MaxValue);
			this.ticks = (long)value;
		}

		public static TickInterval RandomBetween(long min, long max)
		{
            double r = TickInterval.random.NextDouble();
            long capacity = max - min;
            // NextDouble lies in [0, 1), so the truncated product lies in [0, capacity) for
            // positive capacity; for example min 10, max 20 and r 0.55 give 5.5, truncated to 5,
            // and a span of 15.
            long randCap = (long)(capacity * r);
            return new TickInterval(min + randCap);
		}

		public static TickInterval RandomUpTo(long max)
		{
            double r = TickInterval.random.NextDouble();
            // Same scaling without an offset; for positive max the result lies in [0, max).
            long randCap = (long)(max * r);
            return new TickInterval(randCap);
		}

		internal long Value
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

		public static TickInterval operator -(TickInterval a, TickInterval b)
		{
			TickInterval result;
			result.ticks = a.ticks - b.ticks;
			return result;
		}

		public static TickInterval operator +(TickInterval a, TickInterval b)
		{
			TickInterval result;
			result.ticks = a.ticks + b.ticks;
			return result;
		}

		public static bool operator ==(TickInterval a, TickInterval b)
		{
			return a.ticks == b.ticks;
		}

		public static bool operator !=(TickInterval a, TickInterval b)
		{
			return a.ticks != b.ticks;
		}

		public static bool operator <=(TickInterval a, TickInterval b)
		{
			return a.ticks <= b.ticks;
		}

		public static bool operator >=(TickInterval a, TickInterval b)
		{
			return a.ticks >= b.ticks;
		}

		public static bool operator <(TickInterval a, TickInterval b)
		{
			return a.ticks < b.ticks;
		}

		public static bool operator >(TickInterval a, TickInterval b)
		{
			return a.ticks > b.ticks;
		}

		public int CompareTo(TickInterval other)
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

		public bool Equals(TickInterval other)
		{
			return this.ticks == other.ticks;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is TickInterval))
			{
				return false;
			}
			return this.Equals((TickInterval)obj);
		}

		public override int GetHashCode()
		{
			return (int)this.ticks;
		}

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendFormat("TickInterval={0}", new object[]
			{
				this.ticks
			});
			return stringBuilder.ToString();
		}

		public static implicit operator long(TickInterval a)
		{
			return a.ticks;
		}

		public static implicit operator float(TickInterval a)
		{
			// Float keeps only 24 significant bits, so counts above 2^24 may round.
			return a.ticks;
		}

		public static implicit operator double(TickInterval a)
		{
			return a.ticks;
		}

		/// <summary>
		/// Lets plain uint values, such as the remainder in Tick's % operator, become intervals.
		/// </summary>
		public static implicit operator TickInterval(uint value)
		{
			TickInterval result;
			result.ticks = value;
			return result;
		}
	}
}
