using Geometry;

namespace Game
{
	public sealed class PhysicsGoal : System.IEquatable<IBattleRecord>, IBattleRecord
	{
		public ZeroBasedRange Target;
		public BoundedRange MaxSpeed;
		public ModedRange Layer;
		public UnboundedRange MaxDistance;
		public FloatPair MaxFacing;
		public Body body;

		public PhysicsGoal(ref Body source)
		{
			body = source;
		}

		public void Snapshot(out ZeroBasedRange target, out BoundedRange maxSpeed, out ModedRange layer, out UnboundedRange maxDistance, out FloatPair maxFacing)
		{
			target = Target;
			maxSpeed = MaxSpeed;
			layer = Layer;
			maxDistance = MaxDistance;
			maxFacing = MaxFacing;
		}

		public void Evaluate(TickInterval filter, out Body result)
		{
			result = body;
		}

		public bool TryEvaluate(TickInterval filter, ref Body other)
		{
			return TryEvaluate(ref other);
		}

		public bool TryEvaluate(ref Body other)
		{
			if ((object)Target != null)
			{
				var anchor = other.GetPosition();
				var distanceSquared = Vector2Helpers.DistanceSquared(anchor, body.GetPosition());

				if (distanceSquared > Target.Max * Target.Max)
				{
					return false;
				}
			}

			if ((object)MaxSpeed != null)
			{
				var speed = other.Velocity.Length();

				if (!MaxSpeed.Contains(speed))
				{
					return false;
				}
			}

			if ((object)MaxDistance != null)
			{
				if (!MaxDistance.Contains(other.AngularVelocity))
				{
					return false;
				}
			}

			if ((object)Layer != null)
			{
				Microsoft.Xna.Framework.Vector2 direction;

				if (Layer.Mode == ModedRange.RangeMode.Exclusive)
				{
					direction = body.GetPosition() - other.GetPosition();
					direction.Normalize();
				}
				else
				{
					direction = body.GetFacing();
				}

				var angle = Vector2Helpers.Dot(other.GetFacing(), direction);

				if (!Layer.Contains(angle))
				{
					return false;
				}
			}

			return true;
		}

		public bool Equals(IBattleRecord otherGoal)
		{
			var goal = otherGoal as PhysicsGoal;

			if (goal == null)
			{
				return false;
			}

			if ((object)Target != (object)goal.Target)
			{
				return false;
			}

			var anchor = body.GetPosition();

			if (anchor != goal.body.GetPosition())
			{
				return false;
			}

			return true;
		}
	}
}
