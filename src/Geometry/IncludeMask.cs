/*
 * Typed 32-bit flag set; BitMask.Matches needs at least one of these bits present in the tested
 * mask.
 */
using System.Collections.Specialized;

namespace Geometry
{
	public struct IncludeMask<T>
	{
		public readonly BitVector32 Bits;
		public IncludeMask(int data)
		{
			this.Bits = new System.Collections.Specialized.BitVector32(data);
		}

		public IncludeMask(IncludeMask<T> other)
		{
			this.Bits = new System.Collections.Specialized.BitVector32(other.Bits);
		}
	}
}
