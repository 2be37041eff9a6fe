/*
 * Pairs a position with a velocity. Integrate scales the velocity by the factor before adding it
 * to the position.
 */
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
namespace Geometry {
	public struct MotionState {
		public Vector3 Position;
		public Vector3 Velocity;
		public void Integrate(float factor){
			Velocity *= factor;
			Position += Velocity;
		}
	}
}
