/*
 * PhysicsGoal tests another body against optional constraints relative to its stored body. A null
 * constraint is skipped. Checks run in order distance, speed, angular speed, alignment, and the
 * first failure returns false.
 */
using Geometry;

namespace Game
{
	public sealed class PhysicsGoal : System.IEquatable<IBattleRecord>, IBattleRecord
	{
		public ZeroBasedRange Target;
		public BoundedRange MaxSpeed;
		public ModedRange Alignment;
		public UnboundedRange MaxAngularSpeed;
		public FloatPair MaxFacing;
		public Body body;

		public PhysicsGoal(ref Body source)
		{
			body = source;
		}

		public void Snapshot(out ZeroBasedRange target, out BoundedRange maxSpeed, out ModedRange layer, out UnboundedRange maxAngularSpeed, out FloatPair maxFacing)
		{
			target = Target;
			maxSpeed = MaxSpeed;
			layer = Alignment;
			maxAngularSpeed = MaxAngularSpeed;
			maxFacing = MaxFacing;
		}

		/// <summary>
		/// Ignores the time and returns the stored body.
		/// </summary>
		public void Evaluate(TickInterval time, out Body result)
		{
			result = body;
		}

		public bool TryEvaluate(TickInterval time, ref Body other)
		{
			return TryEvaluate(ref other);
		}

		/// <summary>
		/// Only Target.Max is used, compared squared: Max 3 and distance 4 give 16 &gt; 9, so the
		/// test fails.
		/// </summary>
		public bool TryEvaluate(ref Body other)
		{
			if (Target != null)
			{
				var anchor = other.GetPosition();
				var distanceSquared = Vector2Helpers.DistanceSquared(anchor, body.GetPosition());

				if (distanceSquared > Target.Max * Target.Max)
				{
					return false;
				}
			}

			if (MaxSpeed != null)
			{
				var speed = other.Velocity.Length();

				if (!MaxSpeed.Contains(speed))
				{
					return false;
				}
			}

			if (MaxAngularSpeed != null)
			{
				if (!MaxAngularSpeed.Contains(other.AngularVelocity))
				{
					return false;
				}
			}

			// Exclusive mode compares the other body's facing with the unit direction from it
			// toward the stored body; other modes use the stored body's facing.
			if (Alignment != null)
			{
				Microsoft.Xna.Framework.Vector2 direction;

				if (Alignment.Mode == ModedRange.RangeMode.Exclusive)
				{
					direction = body.GetPosition() - other.GetPosition();
					direction.Normalize();
				}
				else
				{
					direction = body.GetFacing();
				}

				var alignment = Vector2Helpers.Dot(other.GetFacing(), direction);

				if (!Alignment.Contains(alignment))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Only Target and the stored body's position are compared; the other ranges do not affect
		/// equality.
		/// </summary>
		public bool Equals(IBattleRecord otherGoal)
		{
			var goal = otherGoal as PhysicsGoal;

			if (goal == null)
			{
				return false;
			}

			if (Target != goal.Target)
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
