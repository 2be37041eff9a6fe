/*
 * Drives a vehicle body through a unit's lifecycle events. On creation it builds a sensor, a
 * schedule that runs OnTransition with a 10-tick interval, a thrust controller and a steering
 * controller on top of it, and it starts listening for changes to the front order. Activation and
 * release set the sensor range to 300 or 0, and disposal disposes the sensor. OnMoved records the
 * phase and forwards the sensor's targets to the finished handlers. The other callbacks use the
 * sensor, thrust and steering, which exist only after OnCreated has run.
 */
namespace Game
{
    using System;
    using Geometry;

    public sealed class VehicleBinding<TBody> : IDisposable, IThrustHost where TBody: TimedBody
    {
        public readonly TBody body;
        public FriendlyTargetTracker sensor;
        public IVector2Source motor;
        private Phase phase;
        private ThrustController thrust;
        public MoveController steering;
        public readonly CommandQueue pendingOrders = new CommandQueue();
        /// <summary>
        /// This is a multicast delegate combined by AddFinished and RemoveFinished. It is invoked
        /// only from OnMoved, and only when at least one handler is attached.
        /// </summary>
        private UnitTargetHandler finished;

        /// <summary>
        /// The constructor only stores the body and subscribes to the four events. The sensor,
        /// thrust and steering stay null until the created event fires.
        /// </summary>
        public VehicleBinding(TBody body, EntityEvents events, double range)
        {
            this.body = body;
            events.AddCreatedListener(new UnitCallback(this.OnCreated));
            events.AddActivatedListener(new UnitCallback(this.OnActivated));
            events.AddReleasedListener(new UnitCallback(this.OnReleased));
            events.AddDisposedListener(new UnitCallback(this.OnDisposed));
        }

        private void OnDisposed(Binding unit)
        {
            this.Dispose();
        }

        public void Dispose()
        {
            // The sensor is assigned in OnCreated, so calling Dispose before the created event
            // reaches a null sensor.
            this.sensor.Dispose();
            GC.SuppressFinalize(this);
        }

        private void OnActivated(Binding unit)
        {
            this.sensor.Range(300f);
        }

        private void OnReleased(Binding unit)
        {
            this.sensor.Range(0f);
        }

        private void OnCreated(Binding unit)
        {
            this.sensor = new FriendlyTargetTracker(unit);
            // The schedule is built on the scene's static component bucket for this unit, and it
            // is attached to the unit once the transition has been scheduled and the schedule
            // enabled.
            AgentActionSchedule node = new AgentActionSchedule(unit.Context.GetComponentBucket(SceneManager.ActorGroup.Static), unit);
            ScheduledAction transition = new ScheduledAction();
            NamedAction<Id<ScheduledAction>, Id<ActionGroupTag>, SceneNode> builder = transition;
            builder.AddHandler(new DataCallback<SceneNode>(this.OnTransition));
            ActionQueue<Id<AgentActionSchedule>, Id<ScheduledAction>, Id<ActionGroupTag>, SceneNode> connector = node;
            connector.Schedule(builder, Tick.Zero, new TickInterval(10L));
            connector.SetEnabled(true);
            unit.Attach(node);
            AgentCollider collider = unit.Collider;
            collider.agent.LinearDamping = 0.99f;
            collider.agent.AngularDamping = 0.99f;
            // The thrust controller receives the body's public state by reference, together with
            // the collider and its steering.
            this.thrust = new ThrustController(unit, ref this.body.state, collider, collider.steering);
            // The steering wraps the thrust controller, so the thrust controller has to be built
            // first.
            this.steering = new MoveController(unit, unit.Context, collider, this.thrust);
            this.steering.AddMoved(new AgentStateHandler(this.OnMoved));
            unit.Orders.AddFrontChanged(new OrderHandler(this.OnFrontChanged));
        }

        // The front order is the one carried out: a go-to order's goal is handed to the steering (which keeps it until
        // the next) and the unit's body, which may have come to rest, is woken.
        private void OnFrontChanged(TargetSource order)
        {
            order.Activate();
            SeekingItem seeking = order as SeekingItem;
            if (seeking != null && !seeking.IsArrived())
            {
                this.steering.SetGoal(seeking.Steering());
                order.Unit().Collider.SetColliding(true);
            }
        }

        private void OnMoved(SceneNode entity, Phase newPhase)
        {
            this.phase = newPhase;
            if (this.finished != null) this.finished((Binding) entity, this.sensor.targets);
        }

        public ICaster Anchor()
        {
            return this.body as ICaster;
        }

        public void ApplyThrust(Binding unit, IVector2Source target, ThrustLevel level, Switch toggle)
        {
            // Only the destination and the seeking flag change here. The flag is set only when
            // toggle is On; any other value clears it.
            this.thrust.Destination = target;
            this.thrust.Flags.Seeking = toggle == Switch.On;
        }

        public void AdjustThrust(Binding unit, ObservedTargetList targets, ThrustLevel level)
        {
            // An empty target list leaves the steering goal unchanged. Otherwise only the first
            // target is linked.
            if (targets.Count() > 0) this.Link(unit, targets.First());
        }

        public void RemoveFinished(UnitTargetHandler handler)
        {
            this.finished -= handler;
        }

        public void AddFinished(UnitTargetHandler handler)
        {
            this.finished += handler;
        }

        // A seek order's target: the steering takes the target's position as its goal, in the form of a go-to goal (see
        // SeekingItem), which slows the unit on arrival; the unit's body is woken.
        public void Link(Binding source, Binding target)
        {
            Body goal = new Body(target.Collider.Origin, Microsoft.Xna.Framework.Vector2.Zero);
            // The goal is a body at the target collider's origin with zero velocity. It carries a
            // target range of 0 to 5, an inclusive alignment range of 0.97 to 1, a speed range of
            // 0 to 1, and a facing pair of 30 and 0.1.
            this.steering.SetGoal(new PhysicsGoal(ref goal) { Target = new ZeroBasedRange(0f, 5f), Alignment = new ModedRange(0.97f, 1f, ModedRange.RangeMode.Inclusive), MaxSpeed = new BoundedRange(0f, 1f), MaxFacing = new FloatPair { X = 30f, Y = 0.1f } });
            source.Collider.SetColliding(true);
        }

        public void Unlink(Binding source, Binding target)
        {
            // Stop is called whatever the source and target are, so any current goal is dropped.
            this.steering.Stop();
        }

        private void OnTransition(SceneNode entity, object state)
        {
            Binding unit = (Binding) entity;
            // The orders are cleared before the pending ones are appended. The pending queue
            // itself is not emptied, so each run replaces the unit's orders with the same pending
            // set instead of adding to them.
            unit.Orders.Clear();
            // The phase is forced to Idle only when it already differs from the default value.
            if (this.phase != default(Phase))
            {
                this.phase = Phase.Idle;
            }
            unit.Orders.AppendRange(this.pendingOrders);
        }
    }
}
