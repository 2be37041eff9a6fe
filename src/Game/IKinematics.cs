/*
 * Settable double-precision duration paired with a two-dimensional velocity.
 */
using Microsoft.Xna.Framework;

namespace Game
{
	public interface IKinematics
	{
		double Duration { get; set; }
		Vector2 Velocity { get; set; }
	}
}
