/*
 * Holds a 32-bit flag set tagged with type T and tests it against include and exclude masks
 * carrying the same T.
 */
using System.Collections.Specialized;

namespace Geometry
{
	public struct BitMask<T>
	{
		public readonly BitVector32 Bits;
		public BitMask(int data)
		{
			this.Bits = new System.Collections.Specialized.BitVector32(data);
		}

		public BitMask(BitMask<T> other)
		{
			this.Bits = new System.Collections.Specialized.BitVector32(other.Bits);
		}

		/// <summary>
		/// Example: bits 0110, include 0010 and exclude 1000 give true; an include mask with no
		/// bits set never matches.
		/// </summary>
		public bool Matches(IncludeMask<T> include, ExcludeMask<T> exclude)
		{
			return ((include.Bits.Data & this.Bits.Data) != 0 && (exclude.Bits.Data & this.Bits.Data) == 0);
		}
	}
}
