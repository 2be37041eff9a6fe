/*
 * Bundles a mask with its own include and exclude rules; IsCompatibleWith is true only when each
 * side's bits pass the other side's rules, so the test is symmetric.
 */
namespace Geometry
{
	public struct FilterSet<T>
	{
		public readonly BitMask<T> Bits;
		public readonly IncludeMask<T> Include;
		public readonly ExcludeMask<T> Exclude;
		public FilterSet(int bits, int include, int exclude)
		{
			this.Bits = new BitMask<T>(bits);
			this.Include = new IncludeMask<T>(include);
			this.Exclude = new ExcludeMask<T>(exclude);
		}

		public bool IsCompatibleWith(FilterSet<T> other)
		{
			if (this.Bits.Matches(other.Include, other.Exclude))
			{
				return other.Bits.Matches(this.Include, this.Exclude);
			}
			return false;
		}
	}
}
