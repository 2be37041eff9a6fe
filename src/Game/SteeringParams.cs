/*
 * Plain mutable holder for one force, one impulse and a torque.
 */
namespace Game {
	public sealed class SteeringParams {
		public global::Microsoft.Xna.Framework.Vector2 Force, Impulse;
		public float Torque;
		public SteeringParams() { }
	}
}
