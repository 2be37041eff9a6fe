/*
 * Drives one agent from its entity's lifecycle events. Creation builds the sensor, the schedule,
 * the aim controller and the mover. Activation and release switch the sensor's range between 300
 * and 0, and disposal disposes the sensor. Every 10 ticks a scheduled transition replaces the
 * agent's orders with pendingOrders. Whenever the front order changes, the mover gets a new
 * target. Creation must come before the other events, because those handlers use objects that only
 * _OnCreated assigns.
 */
using System;
using Microsoft.Xna.Framework;
using Geometry;

namespace Game
{
    public sealed class FormationAgent<TAgent> : IDisposable
    {
        public readonly TAgent agent;
        public FriendlyTargetTracker sensor;
        public AffineTransform unit;
        private Phase _phase;
        private AimController _aimController;
        public VehicleController mover;
        public readonly CommandQueue pendingOrders = new CommandQueue();

        public FormationAgent( TAgent owner, EntityEvents events, double interval )
        {
            agent = owner;
            // Each lifecycle event gets its own callback; the interval argument is not stored.
            events.AddCreatedListener( new UnitCallback( _OnCreated ) );
            events.AddActivatedListener( new UnitCallback( _OnActivated ) );
            events.AddReleasedListener( new UnitCallback( _OnReleased ) );
            events.AddDisposedListener( new UnitCallback( _OnDisposed ) );
        }

        private void _OnDisposed( Binding binding )
        {
            Dispose();
        }

        public void Dispose()
        {
            sensor.Dispose();
            GC.SuppressFinalize( this );
        }

        private void _OnActivated( Binding binding )
        {
            sensor.Range( 300f );
        }

        private void _OnReleased( Binding binding )
        {
            sensor.Range( 0f );
        }

        private void _OnCreated( Binding binding )
        {
            sensor = new FriendlyTargetTracker( binding );
            // The schedule takes its components from the static actor group and runs the
            // transition from tick zero, repeating at a 10-tick interval.
            var node = new AgentActionSchedule( binding.Context.GetComponentBucket( SceneManager.ActorGroup.Static ), binding );
            var transition = new ScheduledAction();
            transition.AddHandler( new DataCallback<SceneNode>( _OnTransition ) );
            var connector = (ActionQueue<Id<AgentActionSchedule>, Id<ScheduledAction>, Id<ActionGroupTag>, SceneNode>)node;
            connector.Schedule( transition, Tick.Zero, new TickInterval( 10L ) );
            connector.SetEnabled( true );
            binding.Attach( node );
            AgentCollider collider = binding.Collider;
            // Damping of 0.99 on both linear and angular motion makes the body stop soon after its
            // drive ends.
            collider.agent.LinearDamping = 0.99f;
            collider.agent.AngularDamping = 0.99f;
            _aimController = new AimController( binding );
            // The mover is built after the aim controller because it takes that controller as an
            // argument.
            mover = new VehicleController( binding, binding.Context, binding.Model.Second, _aimController );
            mover.AddChangeHandler( new AgentStateHandler( _OnPhaseChanged ) );
            binding.Orders.AddFrontChanged( new OrderHandler( _OnFrontChanged ) );
        }

        // The front order is the one carried out: a go-to order's goal becomes the turret's target, which it turns to face.
        private void _OnFrontChanged( TargetSource order )
        {
            order.Activate();
            // The as-cast yields null for orders that are not SeekingItem, so those are only
            // activated; a seeking order that has already arrived sets no new target.
            var seeking = order as SeekingItem;
            if ( seeking != null && !seeking.IsArrived() )
                mover.SetTarget( seeking.Steering() );
        }

        private void _OnPhaseChanged( SceneNode source, Phase phase )
        {
            _phase = phase;
        }

        private void _OnTransition( SceneNode source, object state )
        {
            var binding = (Binding)source;
            // The orders are cleared before pendingOrders is appended, so each run rebuilds the
            // list instead of adding to it.
            binding.Orders.Clear();
            // Any phase other than the default is reset to Idle on each transition.
            if ( _phase != default( Phase ) )
                _phase = Phase.Idle;
            binding.Orders.AppendRange( pendingOrders );
        }
    }
}
