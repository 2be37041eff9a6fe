/*
 * Mutable value type holding three float measurements: weight, height and depth.
 */
namespace Game
{
	public struct Dimensions
	{
		public float Weight;
		public float Height;
		public float Depth;
	}
}
