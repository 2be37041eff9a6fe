namespace Game
{
    using System;

    public sealed class VehicleBinding<TBody> : IDisposable where TBody: TimedBody
    {
        public readonly TBody body;
        public FriendlyTargetTracker driver;
        public IVector2Source motor;
        private Phase phase;
        private ThrustController thrust;
        public MoveController steering;
        public readonly CommandQueue marker = new CommandQueue();

        public VehicleBinding(TBody body, EntityEvents events, double range)
        {
            this.body = body;
            events.AddCreatedListener(new UnitCallback(this.OnCreated));
            events.AddDestroyedListener(new UnitCallback(this.OnDestroyed));
            events.AddUpdatedListener(new UnitCallback(this.OnUpdated));
            events.AddDamagedListener(new UnitCallback(this.OnDamaged));
        }

        private void OnDamaged(Binding unit)
        {
            this.Dispose();
        }

        public void Dispose()
        {
            this.driver.Dispose();
            GC.SuppressFinalize(this);
        }

        private void OnDestroyed(Binding unit)
        {
            this.driver.Intensity(300f);
        }

        private void OnUpdated(Binding unit)
        {
            this.driver.Intensity(0f);
        }

        private void OnCreated(Binding unit)
        {
            this.driver = new FriendlyTargetTracker(unit);
            Simulation node = new Simulation(unit.Context.GetService(IGameContext.ServiceKind.Primary), unit);
            Transition2 transition = new Transition2();
            IGraphBuilder<Box<Transition2>, Box<Edge>, IEntity> builder = transition;
            builder.SetHandler(new Handler<IEntity>(this.OnTransition));
            IGraphConnector<Box<Simulation>, Box<Transition2>, Box<Edge>, IEntity> connector = node;
            connector.Connect(builder, IQueryRule.Timed, new IQueryFilter(10L));
            connector.SetEnabled(true);
            unit.Attach(node);
            AgentCollider collider = unit.AsAttachable;
            collider.linearDamping = 0.99f;
            collider.angularDamping = 0.99f;
            this.thrust = new ThrustController(unit, ref this.body.state, collider, collider.sharedPosition);
            this.steering = new MoveController(unit, unit.Context, collider, this.thrust);
            this.steering.AddMoved(new AgentStateHandler(this.OnMoved));
        }

        private void OnMoved(IEntity entity, Phase newPhase)
        {
            this.phase = newPhase;
        }

        private void OnTransition(IEntity entity, object state)
        {
            Binding unit = (Binding) entity;
            unit.Filter.Clear();
            if (this.phase != default(Phase))
            {
                this.phase = Phase.Idle;
            }
            unit.Filter.Push(this.marker);
        }
    }
}
