/*
 * Pairs an include and an exclude mask and tests a BitMask against both.
 */
namespace Geometry
{
	public struct FilterRule<T>
	{
		public IncludeMask<T> Include;
		public ExcludeMask<T> Exclude;
		public bool Matches(BitMask<T> mask)
		{
			return mask.Matches(this.Include, this.Exclude);
		}
	}
}
