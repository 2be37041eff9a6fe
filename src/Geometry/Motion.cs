/*
 * Mutable holder for a single public float speed value.
 */
namespace Geometry
{
	public sealed class Motion
	{
		public float Speed;
	}
}
