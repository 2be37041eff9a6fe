namespace Game {
	public sealed class SteeringParams {
		public global::Microsoft.Xna.Framework.Vector2 Position, Velocity;
		public float Speed;
		public SteeringParams() { }
	}
}
