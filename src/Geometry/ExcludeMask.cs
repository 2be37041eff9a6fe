/*
 * Typed 32-bit flag set naming bits a BitMask must not share; BitMask.Matches fails if any of them
 * is set.
 */
using System.Collections.Specialized;

namespace Geometry
{
	public struct ExcludeMask<T>
	{
		public readonly BitVector32 Bits;
		public ExcludeMask(int data)
		{
			this.Bits = new System.Collections.Specialized.BitVector32(data);
		}

		public ExcludeMask(ExcludeMask<T> other)
		{
			this.Bits = new System.Collections.Specialized.BitVector32(other.Bits);
		}
	}
}
