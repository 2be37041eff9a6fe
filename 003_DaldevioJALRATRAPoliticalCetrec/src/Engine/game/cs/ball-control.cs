using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace Game
{
	using SimulationGraph = IGraphConnector<Box<Simulation>, Box<Transition2>, Box<Edge>, IEntity>;
	using TransitionBuilder = IGraphBuilder<Box<Transition2>, Box<Edge>, IEntity>;
	using EntryCollection = IEntryCollection<Box<Transition2>, Box<Edge>, IEntity>;
	using EntryGroupView = IEntryGroup<Box<Transition2>, Box<Edge>, IEntity>;
	using EntryStepView = IEntryStep<Box<Transition2>, Box<Edge>, IEntity>;
	using ContactNode = ISearchNode<Box<Transition2>, Box<Edge>, IEntity, ContactSolver.ContactState>;

	/**
	 * \class ContactSolver
	 * \brief Plans thrust input sequences that bring an entity to a goal.
	 *
	 * Simulates the registered control transitions, scores the resulting states
	 * and queues the best sequence on the entity's simulation.
	 */
	public sealed class ContactSolver
	{
		IBattleRecord goal;                  ///< goal currently solved for
		IBattleRecord solvedGoal;            ///< goal of the last search
		ZeroBasedRange distanceRange;        ///< accepted distance to the goal
		BoundedRange speedRange;             ///< accepted speed inside the goal
		ModedRange facingRange;              ///< accepted facing alignment
		UnboundedRange angleRange;           ///< accepted angle
		FloatPair limits;                    ///< near distance (X) and speed limit (Y)
		IEntity entity;                      ///< controlled entity
		IRenderer renderer;                  ///< body simulation
		ThrustController controller;         ///< thrust input state
		IGameContext context;                ///< game context
		EntryList entries;                   ///< registered control transitions
		Simulation simulation;               ///< playback of the chosen sequence

		public FloatRange ForwardRange = new FloatRange( 0f, 0.002f );
		public FloatRange ReverseRange = new FloatRange( -0.002f, 0.002f );

		readonly Box<Simulation> graphBox = Box<Simulation>.Create();
		readonly Box<Simulation> simulationBox = Box<Simulation>.Create();

		/**
		 * Constructs a new solver and registers its control transitions.
		 *
		 * \exfmt ArgumentException Thrown if entity or context is null.
		 */
		public ContactSolver( IEntity entity, IGameContext context, IRenderer renderer, ThrustController controller )
		{
			if ( entity == null || context == null )
				throw new System.ArgumentException();

			this.context = context;
			this.entity = entity;
			this.renderer = renderer;
			this.controller = controller;
			_ = ( SceneTransform )entity.GetProperties()[ SceneTransform.Key ];

			entries = new EntryList();
			RegisterThrustTransitions();
			RegisterStrafeTransitions();
			RegisterSeekTransitions();

			GameArea area = context.GetArea( IGameContext.AreaKind.Primary );
			simulation = new Simulation( simulationBox, area, entity, null );

			SimulationGraph graph = simulation;
			graph.SetStartHandler( new GraphCallback<SimulationGraph>( OnStart ) );
			graph.SetTransitionHandler( new GraphTransitionCallback<SimulationGraph, TransitionBuilder, IEntity>( OnTransition ) );
			graph.SetFinishHandler( new GraphCallback<SimulationGraph>( OnFinish ) );
			entity.AddSimulation( simulation );
		}

		static readonly Box<Edge> edgeBox = Box<Edge>.Create();
		static readonly Box<Transition2> transitionBox = Box<Transition2>.Create();

		public static float ContactStiffness = 17f;
		public static float FrictionFactor = 0f;
		public static float EdgeForce = 17f;
		public static float StickForce = 27f;
		public static float LowerBoundForce = 10f;
		public static float UpperBoundForce = 450f;
		public static float AttenuationWeight = 100f;
		public static float BounceWeight = 0f;
		public static float LimitWeight = 70f;
		public static int MaxIterations = 150;

		/** Raised when a planned sequence finished or no plan was found. */
		public event AgentStateHandler Completed;

		void AddTransition( Box<Transition2> key, object data, uint ticks )
		{
			Transition2 transition = entity.FindTransition( key );
			if ( transition != null )
				( ( EntryCollection )entries ).Add( new EntryGroup( new EntryStep( transition, entity, data, IQueryFilter.FromUInt( ticks ) ) ) );
		}

		void RegisterThrustTransitions()
		{
			for ( uint ticks = 5u; ticks <= 6u; ticks += 5u )
			{
				AddTransition( ThrustController.ReversePressed, null, ticks );
				AddTransition( ThrustController.ForwardPressed, null, ticks );
				AddTransition( ThrustController.ForwardReleased, null, ticks );
			}
		}

		void RegisterStrafeTransitions()
		{
			for ( uint ticks = 5u; ticks <= 6u; ticks += 5u )
			{
				AddTransition( ThrustController.LeftPressed, null, ticks );
				AddTransition( ThrustController.StrafeReleased, null, ticks );
			}
		}

		void RegisterSeekTransitions()
		{
			AddTransition( ThrustController.SeekPressed, null, 5u );
			AddTransition( ThrustController.SeekReleased, null, 5u );
		}

		void OnStart( object graph )
		{
		}

		void OnTransition( object graph, IQueryRule rule, object transition, IEntity owner, object data )
		{
			_ = ( Simulation )graph;
			_ = ( Transition2 )transition;
		}

		void OnFinish( object graph )
		{
			controller.ClearFlags();
			if ( Completed != null )
			{
				Phase phase = Phase.Active;
				IQueryFilter filter = default( IQueryFilter );
				Body body = renderer.GetBody();
				if ( !goal.TryEvaluate( filter, ref body ) )
					phase = Phase.Done;
				( ( SimulationGraph )simulation ).SetActive( false );
				Completed.Invoke( entity, phase );
			}
		}

		bool IsGoal( ContactPair pair )
		{
			Body body = ( ( ContactNode )pair ).GetValue().GetState();
			return goal.TryEvaluate( ( ( ContactNode )pair ).GetValue().GetBody(), ref body );
		}

		/** Sets the goal to solve for and starts a new search. */
		public void SetSpatialIndex( IBattleRecord index )
		{
			goal = index;
			goal.Snapshot( out distanceRange, out speedRange, out facingRange, out angleRange, out limits );
			if ( limits != null )
				controller.Gain = limits.X;
			else
				controller.Gain = 0f;
			Solve();
		}

		/** Sets a goal that keeps the distance to the bound object between min and max. */
		public void AddContact( Binding binding, float min, float max )
		{
			_ = ( ( Entity )binding.AsAttachable ).GetPosition();
			IVector2Source source = binding.AsAttachable.Body.Slot;
			Body body = default( Body );
			body.Slot.Center = source.Center;
			body.Slot.Extent = source.Extent;

			PhysicsGoal contact = new PhysicsGoal( ref body );
			contact.Target = new ZeroBasedRange( min, max );
			contact.Layer = new ModedRange( 0.85f, 1f, ModedRange.RangeMode.Exclusive );
			FloatPair facing = new FloatPair();
			facing.X = max + 15f;
			facing.Y = 0.1f;
			contact.MaxFacing = facing;
			SetSpatialIndex( contact );
		}

		/** Searches an input sequence for the current goal and queues it for playback. */
		public void Solve()
		{
			SimulationGraph graph = simulation;
			if ( goal.Equals( solvedGoal ) && graph.GetPendingCount() > 0 && graph.IsBusy() )
				return;

			solvedGoal = goal;
			ContactOrderComparer comparer = new ContactOrderComparer();
			BestFirstSearch<ContactOrder, ContactPair> search = new BestFirstSearch<ContactOrder, ContactPair>( ContactPair.Wrap, Expand, Score, IsGoal, comparer );

			Body savedBody = renderer.GetBody();
			ThrustController.ThrustFlags savedFlags = controller.Flags;
			ContactPair start = new ContactPair( null, new ContactState( default( IQueryFilter ), renderer.GetBody(), controller.Flags, default( Vector2 ) ) );
			search.Run( start, MaxIterations, 1e+09f );
			renderer.SetBody( savedBody );
			controller.Flags = savedFlags;
			graph.Clear();

			List<ContactPair> path = search.GetPath();
			IQueryRule rule = context.GetDefaultRule();
			if ( path == null )
			{
				Finish( Phase.Idle );
				return;
			}

			bool started = false;
			for ( int i = 0; i < path.Count; i++ )
			{
				ContactPair pair = path[ i ];
				if ( ( ( ContactNode )pair ).GetGroup() == null )
					continue;

				for ( int n = 0; n < ( ( ContactNode )pair ).GetGroup().GetCount(); n++ )
				{
					EntryStepView step = ( EntryStep )( ( ContactNode )pair ).GetGroup().GetAt( n );
					if ( !started )
					{
						step.Refresh();
						if ( IQueryFilter.AreEqual( step.GetDuration(), IQueryFilter.FromUInt( 0u ) ) )
							started = true;
					}
					else
					{
						graph.Add( step.GetTransition(), rule, IQueryFilter.Zero );
					}
					rule = IQueryRule.Combine( rule, step.GetDuration() );
				}
			}

			if ( graph.GetPendingCount() > 0 )
			{
				graph.SetActive( true );
				return;
			}

			Finish( search.HitLimit() ? Phase.Active : Phase.Idle );
		}

		/** Stops the playback and clears the thrust input. */
		public void Reset()
		{
			SimulationGraph graph = simulation;
			graph.Clear();
			graph.SetActive( false );
			controller.ClearFlags();
		}

		void Finish( Phase phase )
		{
			controller.ClearFlags();
			if ( limits != null )
				controller.Flags.Seeking = true;
			if ( Completed != null )
				Completed.Invoke( entity, phase );
		}

		IEnumerable<ContactPair> Expand( ContactPair pair )
		{
			Body target;
			goal.Evaluate( ( ( ContactNode )pair ).GetValue().GetBody(), out target );
			controller.Destination = target.GetSlot();

			ContactPair[] successors = new ContactPair[ ( ( EntryCollection )entries ).GetCount() ];
			for ( int index = 0; index < ( ( EntryCollection )entries ).GetCount(); index++ )
			{
				renderer.SetBody( ( ( ContactNode )pair ).GetValue().GetState() );
				controller.Flags = ( ( ContactNode )pair ).GetValue().GetOwner();
				EntryGroup group = ( EntryGroup )( ( EntryCollection )entries ).GetAt( index );
				ulong elapsed = 0ul;

				for ( int i = 0; i < ( ( EntryGroupView )group ).GetCount(); i++ )
				{
					EntryStepView step = ( EntryStep )( ( EntryGroupView )group ).GetAt( i );
					step.Refresh();
					ulong ticks = ( ulong )IQueryFilter.ToTicks( step.GetDuration() );
					if ( ticks > 0ul )
					{
						elapsed += ticks;
						Vector2 thrust = default( Vector2 );
						Vector2 lateral = default( Vector2 );
						float torque = 0f;
						controller.ComputeThrust( ref thrust, ref lateral, ref torque );
						Vector2 force = thrust;
						while ( ticks-- > 0ul )
						{
							renderer.ApplyForce( force, default( Vector2 ) );
							renderer.ApplyTorque( torque );
							renderer.ApplyInput( controller.Input.Current );
							renderer.Step();
						}
					}
				}

				successors[ index ] = new ContactPair( group, new ContactState( new IQueryFilter( elapsed ), renderer.GetBody(), controller.Flags, default( Vector2 ) ) );
			}

			return successors;
		}

		SearchScore Score( SearchScore score, ContactPair from, ContactPair to )
		{
			SearchScore result = score;
			result.SetCost( result.GetCost() + ( float )IQueryFilter.ToTicks( ( ( ContactNode )to ).GetGroup().GetDuration() ) );

			Body state = ( ( ContactNode )to ).GetValue().GetState();
			Vector2 start = state.GetSlot().ToVector2();
			Body target;
			goal.Evaluate( ( ( ContactNode )to ).GetValue().GetBody(), out target );
			Vector2 targetPosition = target.GetPosition();

			float cost = 0f;
			Vector2 offset = targetPosition - start;
			float distance = offset.Length();
			bool near = false;
			if ( limits != null )
			{
				near = distance < limits.X;
				if ( !near && state.Velocity.Length() < 0.1f )
					cost += StickForce;
			}
			cost += distanceRange.Target( distance ) * ContactStiffness;

			Vector2 velocity = state.Velocity;
			float speed = velocity.Length();
			Vector2 heading = velocity / speed;
			Vector2 direction = offset / distance;
			IVector2Source slot = state.GetSlot();
			Vector2 facing = new Vector2( slot.DirX, slot.DirY );
			cost += System.Math.Abs( state.Angle ) * FrictionFactor;

			bool inRange = false;
			if ( distanceRange != null )
			{
				inRange = distanceRange.Contains( distance );
				if ( inRange )
				{
					if ( speedRange != null && !speedRange.Contains( speed ) )
						cost += speedRange.Target( speed ) * AttenuationWeight;

					if ( angleRange != null && !angleRange.Contains( state.Angle ) )
						cost += angleRange.Target( state.Angle ) * BounceWeight;

					if ( facingRange != null )
					{
						Vector2 look = state.GetFacing();
						float alignment;
						if ( facingRange.Mode == ModedRange.RangeMode.Exclusive )
						{
							Vector2.Dot( ref direction, ref look, out alignment );
						}
						else
						{
							Vector2 targetFacing = target.GetFacing();
							Vector2.Dot( ref targetFacing, ref look, out alignment );
						}
						if ( !facingRange.Contains( alignment ) )
							cost += facingRange.Target( alignment ) * LimitWeight;
					}
				}
			}

			if ( !near && !inRange )
			{
				float headingAlignment;
				Vector2.Dot( ref heading, ref direction, out headingAlignment );
				if ( headingAlignment < 1f )
					cost += -( headingAlignment - 1f ) * LowerBoundForce;

				float facingAlignment;
				Vector2.Dot( ref facing, ref direction, out facingAlignment );
				if ( facingAlignment < 1f )
					cost += -( facingAlignment - 1f ) * UpperBoundForce;
			}
			else if ( limits != null && speed > limits.Y )
			{
				cost += ( speed - limits.Y ) * EdgeForce;
			}

			result.SetEstimate( cost );
			return result;
		}

		/** State reached after simulating a group of transitions. */
		public sealed class ContactState
		{
			IQueryFilter elapsed;
			Body state;
			ThrustController.ThrustFlags owner;
			Vector2 offset;

			public ContactState( IQueryFilter elapsed, Body state, ThrustController.ThrustFlags owner, Vector2 offset )
			{
				this.elapsed = elapsed;
				this.state = state;
				this.owner = owner;
				this.offset = offset;
			}

			public IQueryFilter GetBody()
			{
				return elapsed;
			}

			public Body GetState()
			{
				return state;
			}

			public ThrustController.ThrustFlags GetOwner()
			{
				return owner;
			}

			public Vector2 GetOffset()
			{
				return offset;
			}
		}

		/** Orders search states by angle, slot and velocity. */
		public sealed class ContactOrder : IComparable<ContactOrder>
		{
			public ContactState Pair;

			public ContactOrder( ContactPair pair )
			{
				Pair = ( ( ContactNode )pair ).GetValue();
			}

			public int CompareTo( ContactOrder Other )
			{
				if ( Pair.GetState().Angle > Other.Pair.GetState().Angle )
					return 1;
				if ( Pair.GetState().Angle < Other.Pair.GetState().Angle )
					return -1;

				int result = Pair.GetState().GetSlot().GetHashCode().CompareTo( Other.Pair.GetState().GetSlot().GetHashCode() );
				if ( result != 0 )
					return result;

				if ( ( Pair.GetState().Velocity - Other.Pair.GetState().Velocity ).LengthSquared() > 0f )
					return 1;
				return 0;
			}
		}

		public sealed class ContactOrderComparer : IEqualityComparer<ContactOrder>
		{
			public ContactOrderComparer()
			{
			}

			public bool Equals( ContactOrder a, ContactOrder b )
			{
				return a.CompareTo( b ) == 0;
			}

			public int GetHashCode( ContactOrder a )
			{
				Body state = a.Pair.GetState();
				return state.Angle.GetHashCode() ^ state.GetSlot().GetHashCode();
			}
		}

		public sealed class ContactPair : SearchNode<ContactState>
		{
			public ContactPair( EntryGroup group, ContactState state ) : base( group, state )
			{
			}

			public static ContactOrder Wrap( ContactPair pair )
			{
				ContactOrder order = new ContactOrder( pair );
				return order;
			}
		}
	}
}
