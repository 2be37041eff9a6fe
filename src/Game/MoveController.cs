/*
 * Drives a physics body toward a goal record, one physics tick at a time. SetGoal copies the
 * goal's ranges once and subscribes OnUpdate to the owner's Physics phase. Each tick, OnUpdate
 * sets the thrust controller's flags from distance and heading, and ApplyThrust turns those flags
 * into force, torque and impulse on the body. When the goal reports it is reached, OnFinished
 * clears the flags, unsubscribes and notifies the moved handlers with Phase.Done. Stop drops the
 * goal but stays subscribed, so later ticks brake.
 */
using Geometry;

namespace Game {
	public sealed class MoveController {
		private SceneNode owner;
		private IRenderer body;
		private ThrustController thrust;
		private AgentStateHandler moved;
		private IBattleRecord goal;
		private IBattleRecord previousGoal;
		private ZeroBasedRange distanceRange;
		private BoundedRange speedRange;
		private ModedRange facingRange;
		private UnboundedRange angleRange;
		private FloatPair arrivalRange;
		private bool listening;
		public FloatRange ForwardAcceleration = new FloatRange(0f, 0.002f);
		public FloatRange ReverseAcceleration = new FloatRange(-0.002f, 0.002f);
		public MoveController(SceneNode owner, SceneManager context, IRenderer body, ThrustController thrust) {
			this.owner = owner;
			this.body = body;
			this.thrust = thrust;
		}
		/// <summary>
		/// This is the absolute cross value above which the body turns even while the target lies
		/// ahead: with a positive dot, a cross of 0.05 leaves both turn flags off, while 0.2 turns.
		/// </summary>
		private static float TurnThreshold = 0.1f;
		/// <summary>
		/// Synchronized locks on the instance, so concurrent add and remove calls cannot lose a
		/// handler from the combined delegate.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public void AddMoved(AgentStateHandler handler) {
			moved = (AgentStateHandler) global::System.Delegate.Combine(moved, handler);
		}
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public void RemoveMoved(AgentStateHandler handler) {
			moved = (AgentStateHandler) global::System.Delegate.Remove(moved, handler);
		}
		public void Stop() {
			if (goal != null) {
				SetGoal(null);
			}
		}
		/// <summary>
		/// Snapshot overwrites all five range fields; a null goal leaves them and the gain
		/// untouched. arrivalRange.X is both the thrust gain and the arrival radius used in
		/// OnUpdate.
		/// </summary>
		public void SetGoal(IBattleRecord newGoal) {
			goal = newGoal;
			if (goal != null) {
				goal.Snapshot(out distanceRange, out speedRange, out facingRange, out angleRange, out arrivalRange);
				if (arrivalRange != null) {
					thrust.Gain = arrivalRange.X;
				}
				else {
					thrust.Gain = 0f;
				}
			}
			// This subscribes even for a null goal, so the next ticks brake; the setter ignores a
			// repeat, so the handler is never added twice.
			IsListening = true;
		}
		public void Release() {
			thrust.ClearFlags();
			IsListening = false;
		}
		/// <summary>
		/// Flags are cleared and the handler unsubscribed before moved is raised, so a handler that
		/// calls SetGoal again subscribes afresh.
		/// </summary>
		private void OnFinished(Phase phase) {
			thrust.ClearFlags();
			IsListening = false;
			if (moved != null) {
				moved(owner, phase);
			}
		}
		private bool IsListening {
			get {
				return listening;
			}
			set {
				// The setter acts only on a change, keeping one subscription per listening period.
				if (listening == value) {
					return;
				}
				listening = value;
				if (value) {
					owner.AddHandler(UpdateScheduler.UpdatePhase.Physics, new SceneNode.NodeHandler(OnUpdate));
				}
				else {
					owner.RemoveHandler(UpdateScheduler.UpdatePhase.Physics, new SceneNode.NodeHandler(OnUpdate));
				}
			}
		}
		private void OnUpdate(SceneNode entity) {
			if (goal != null) {
				thrust.Flags.Brake = false;
				Body target;
				goal.Evaluate(TickInterval.Zero, out target);
				Body reached = body.GetBody();
				if (goal.TryEvaluate(TickInterval.Zero, ref reached)) {
					OnFinished(Phase.Done);
					ApplyThrust(); // this tick's thrust with the flags cleared: it damps the body to rest
					return;
				}
				thrust.Destination = target.GetSlot();
				global::Microsoft.Xna.Framework.Vector2 targetPosition = new global::Microsoft.Xna.Framework.Vector2(target.GetSlot().X, target.GetSlot().Y);
				global::Microsoft.Xna.Framework.Vector2 currentPosition = new global::Microsoft.Xna.Framework.Vector2(body.GetBody().GetSlot().X, body.GetBody().GetSlot().Y);
				global::Microsoft.Xna.Framework.Vector2 offset = targetPosition - currentPosition;
				float distance = offset.Length();
				global::Microsoft.Xna.Framework.Vector2 direction;
				float dot, cross;
				bool turnRight;
				Body current = body.GetBody();
				global::Microsoft.Xna.Framework.Vector2 heading = current.GetFacing();
				// Inside the arrival radius, the body lines up with the target's facing instead of
				// pointing at it: with radius 50 and distance 30, this branch runs with Seeking
				// on.
				if (arrivalRange != null && distance < arrivalRange.X) {
					thrust.Flags.Seeking = true;
					direction = target.GetFacing();
					if (distanceRange != null) {
						// Above the distance range the body drives forward, below it reverses, and
						// within it coasts with both flags off.
						switch (distanceRange.GetPosition(distance)) {
							case FloatRange.RangePosition.Above: {
								thrust.Flags.Forward = true;
								thrust.Flags.Reverse = false;
								break;
							}

							case FloatRange.RangePosition.Below: {
								thrust.Flags.Forward = false;
								thrust.Flags.Reverse = true;
								break;
							}

							case FloatRange.RangePosition.Within: {
								thrust.Flags.Forward = false;
								thrust.Flags.Reverse = false;
								break;
							}
						}
					}
					else {
						thrust.Flags.Forward = true;
						thrust.Flags.Reverse = false;
					}
				}
				else {
					thrust.Flags.Seeking = false;
					direction = offset;
					direction /= distance;
					if (distanceRange != null) {
						switch (distanceRange.GetPosition(distance)) {
							case FloatRange.RangePosition.Above: {
								thrust.Flags.Forward = true;
								thrust.Flags.Reverse = false;
								break;
							}

							case FloatRange.RangePosition.Below: {
								thrust.Flags.Forward = false;
								thrust.Flags.Reverse = true;
								break;
							}

							case FloatRange.RangePosition.Within: {
								thrust.Flags.Forward = false;
								thrust.Flags.Reverse = false;
								break;
							}
						}
					}
					else {
						thrust.Flags.Seeking = false;
						direction = offset / distance;
						thrust.Flags.Forward = true;
					}
				}
				dot = Vector2Helpers.Dot(heading, direction);
				cross = Vector2Helpers.Cross(heading, direction);
				// The body turns when the target is behind (dot at most zero) or off by more than
				// the threshold; a negative cross picks right, otherwise left.
				if ((dot <= 0f) || (global::System.Math.Abs(cross) > TurnThreshold)) {
					turnRight = cross < 0f;
					thrust.Flags.Right = turnRight;
					thrust.Flags.Left = !turnRight;
				}
				else {
					thrust.Flags.Right = false;
					thrust.Flags.Left = false;
				}
			}
			else {
				// With no goal, the listener still runs and only brakes.
				thrust.Flags.Brake = true;
			}
			ApplyThrust();
		}
		/// <summary>
		/// Force, impulse and torque start at zero and the thrust controller fills them from its
		/// flags; the force is applied at a zero offset, followed by torque and impulse.
		/// </summary>
		private void ApplyThrust() {
			global::Microsoft.Xna.Framework.Vector2 force = default(global::Microsoft.Xna.Framework.Vector2);
			global::Microsoft.Xna.Framework.Vector2 impulse = default(global::Microsoft.Xna.Framework.Vector2);
			float torque = 0f;
			thrust.ComputeThrust(ref force, ref impulse, ref torque);
			body.ApplyForce(force, default(global::Microsoft.Xna.Framework.Vector2));
			body.ApplyTorque(torque);
			body.ApplyImpulse(impulse);
		}
	}
}
