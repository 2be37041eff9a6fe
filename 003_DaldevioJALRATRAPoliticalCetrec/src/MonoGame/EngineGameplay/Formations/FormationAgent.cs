using System;
using Microsoft.Xna.Framework;

namespace Game
{
    public sealed class FormationAgent<TAgent> : IDisposable
    {
        public readonly TAgent agent;
        public FriendlyTargetTracker speedController;
        public FormationSlot unit;
        private Phase _phase;
        private AimController _aimController;
        public VehicleController mover;
        public readonly CommandQueue marker = new CommandQueue();

        public FormationAgent( TAgent owner, EntityEvents events, double interval )
        {
            agent = owner;
            events.AddCreatedListener( new UnitCallback( _OnCreated ) );
            events.AddDestroyedListener( new UnitCallback( _OnDestroyed ) );
            events.AddUpdatedListener( new UnitCallback( _OnUpdated ) );
            events.AddDamagedListener( new UnitCallback( _OnDamaged ) );
        }

        private void _OnDamaged( Binding binding )
        {
            Dispose();
        }

        public void Dispose()
        {
            speedController.Dispose();
            GC.SuppressFinalize( this );
        }

        private void _OnDestroyed( Binding binding )
        {
            speedController.Intensity( 300f );
        }

        private void _OnUpdated( Binding binding )
        {
            speedController.Intensity( 0f );
        }

        private void _OnCreated( Binding binding )
        {
            speedController = new FriendlyTargetTracker( binding );
            var node = new UnitNode( binding.Context.GetService( Engine2.ServiceKind.Scheduler ), (ActionSource)binding );
            var transition = new Transition2();
            ((IGraphBuilder<Box<Transition2>, Box<Edge>, ActionSource>)transition).AddHandler( new Handler<ActionSource>( _OnTransition ) );
            var connector = (IGraphConnector<Box<UnitNode>, Box<Transition2>, Box<Edge>, ActionSource>)node;
            connector.Connect( (IGraphBuilder<Box<Transition2>, Box<Edge>, ActionSource>)transition, Transition.Immediate, new Duration( 10L ) );
            connector.SetActive( true );
            binding.Attach( node );
            AgentCollider collider = binding.AsAttachable;
            collider.LinearDamping = 0.99f;
            collider.AngularDamping = 0.99f;
            _aimController = new AimController( binding );
            mover = new VehicleController( binding, binding.Context, binding.Tracker.Settings, _aimController );
            mover.AddChangeHandler( new AgentStateHandler( _OnPhaseChanged ) );
        }

        private void _OnPhaseChanged( ActionSource source, Phase phase )
        {
            _phase = phase;
        }

        private void _OnTransition( ActionSource source, object state )
        {
            var binding = (Binding)(object)source;
            binding.Filter.Clear();
            if ( _phase != default( Phase ) )
                _phase = Phase.Idle;
            binding.Filter.Enqueue( marker );
        }
    }
}
