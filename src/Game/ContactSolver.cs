/*
 * Plans a sequence of thrust, turn and seek inputs for one entity by searching over simulated
 * outcomes, then plays the chosen steps back on the entity's action schedule. Solve seeds a
 * PathSearch whose Expand callback replays each registered transition group on the shared rigid
 * body from a stored state. Score ranks the reached states against the goal's ranges, and IsGoal
 * asks the goal whether a state satisfies it. Because Expand overwrites the body and the
 * controller flags, Solve saves and restores them around seeding. SetGoal, or AddContact which
 * builds a goal and calls it, has to run before Solve, since Solve dereferences goal.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using Geometry;

namespace Game
{
	using SimulationGraph = ActionQueue<Id<AgentActionSchedule>, Id<ScheduledAction>, Id<ActionGroupTag>, SceneNode>;
	using TransitionBuilder = NamedAction<Id<ScheduledAction>, Id<ActionGroupTag>, SceneNode>;
	using EntryCollection = ActionBatch<Id<ScheduledAction>, Id<ActionGroupTag>, SceneNode>;
	using EntryGroupView = ActionSequence<Id<ScheduledAction>, Id<ActionGroupTag>, SceneNode>;
	using EntryStepView = ActionStep<Id<ScheduledAction>, Id<ActionGroupTag>, SceneNode>;
	using ContactNode = ScopedPair<Id<ScheduledAction>, Id<ActionGroupTag>, SceneNode, ContactSolver.ContactState>;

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
		/// <summary>
		/// When non-null, X sets the controller gain and the "near" threshold in Score, and Y caps
		/// speed there. When null, the gain is zero and Finish does not turn seeking on.
		/// </summary>
		FloatPair limits;                    ///< near distance (X) and speed limit (Y)
		SceneNode entity;                    ///< controlled entity
		IRenderer rigidBody;                 ///< body simulation
		ThrustController controller;         ///< thrust input state
		SceneManager context;                ///< game context
		ScheduledActionSet entries;          ///< registered control transitions
		AgentActionSchedule simulation;      ///< playback of the chosen sequence

		public FloatRange ForwardRange = new FloatRange( 0f, 0.002f );
		public FloatRange ReverseRange = new FloatRange( -0.002f, 0.002f );

		readonly Id<AgentActionSchedule> graphBox = Id<AgentActionSchedule>.Create();
		/// <summary>
		/// Identity of the playback schedule that is created in the constructor.
		/// </summary>
		readonly Id<AgentActionSchedule> simulationBox = Id<AgentActionSchedule>.Create();

		/**
		 * Constructs a new solver and registers its control transitions.
		 *
		 * \exception ArgumentException Thrown if entity or context is null.
		 */
		public ContactSolver( SceneNode entity, SceneManager context, IRenderer rigidBody, ThrustController controller )
		{
			// Both checks happen before any field is assigned, so a rejected call leaves nothing
			// half-built.
			if ( entity == null || context == null )
				throw new System.ArgumentException();

			this.context = context;
			this.entity = entity;
			this.rigidBody = rigidBody;
			this.controller = controller;
			// The cast result is discarded, so this line only fails when the entity's property
			// stored under Actor.SharedIds is not an Actor.
			_ = ( Actor )entity.GetProperties()[ Actor.SharedIds ];

			// The set must exist before registration, because AddTransition appends to it.
			// Registration order fixes the index order of successors in Expand.
			entries = new ScheduledActionSet();
			RegisterThrustTransitions();
			RegisterTurnTransitions();
			RegisterSeekTransitions();

			ScheduleFactory area = context.GetComponentBucket( SceneManager.ActorGroup.Static );
			simulation = new AgentActionSchedule( simulationBox, area, entity, null );

			// Start wakes the body, each transition is only type-checked, and finish clears input
			// and reports.
			SimulationGraph graph = simulation;
			graph.SetStarting( new ScheduleCallback<SimulationGraph>( OnStart ) );
			graph.SetHandler( new ScheduledCallback<SimulationGraph, TransitionBuilder, SceneNode>( OnTransition ) );
			graph.SetFinished( new ScheduleCallback<SimulationGraph>( OnFinish ) );
			// Attaching the schedule lets queued steps play on this entity.
			entity.Attach( simulation );
			// the played thrust flags become the body's steering input each frame, between its reset and its apply
			( ( AgentCollider )rigidBody ).Steering += new SceneNode.NodeHandler( controller.Update );
		}

		static readonly Id<ActionGroupTag> edgeBox = Id<ActionGroupTag>.Create();
		static readonly Id<ScheduledAction> transitionBox = Id<ScheduledAction>.Create();

		/// <summary>
		/// Score reads these static weights on every call, so changing one affects every solver.
		/// FrictionFactor and BounceWeight start at zero, so their terms add nothing until they are
		/// set.
		/// </summary>
		public static float ContactStiffness = 17f;
		public static float FrictionFactor = 0f;
		public static float EdgeForce = 17f;
		public static float StickForce = 27f;
		public static float LowerBoundForce = 10f;
		public static float UpperBoundForce = 450f;
		public static float AttenuationWeight = 100f;
		public static float BounceWeight = 0f;
		public static float LimitWeight = 70f;
		/// <summary>
		/// Passed to Seed as the search's iteration limit.
		/// </summary>
		public static int MaxIterations = 150;

		/** Raised when a planned sequence finished or no plan was found. */
		public event AgentStateHandler Completed;

		/// <summary>
		/// Each found action becomes its own one-item group with the given data and tick length.
		/// Keys the entity cannot find are skipped, so entries may hold fewer groups than were
		/// registered.
		/// </summary>
		void AddTransition( Id<ScheduledAction> key, object data, uint ticks )
		{
			ScheduledAction transition = entity.Find( key );
			if ( transition != null )
				( ( EntryCollection )entries ).AddSequence( new ScheduledActionCollection( new ScheduledActionItem( transition, entity, data, ticks ) ) );
		}

		void RegisterThrustTransitions()
		{
			// The loop runs once with ticks = 5, since the next value, 10, exceeds 6.
			for ( uint ticks = 5u; ticks <= 6u; ticks += 5u )
			{
				AddTransition( ThrustController.ReversePressed, null, ticks );
				AddTransition( ThrustController.ForwardPressed, null, ticks );
				AddTransition( ThrustController.ForwardReleased, null, ticks );
			}
		}

		void RegisterTurnTransitions()
		{
			// Same single pass at 5 ticks as the thrust registration.
			for ( uint ticks = 5u; ticks <= 6u; ticks += 5u )
			{
				AddTransition( ThrustController.LeftPressed, null, ticks );
				AddTransition( ThrustController.TurnReleased, null, ticks );
			}
		}

		void RegisterSeekTransitions()
		{
			AddTransition( ThrustController.SeekPressed, null, 5u );
			AddTransition( ThrustController.SeekReleased, null, 5u );
		}

		void OnStart( object graph )
		{
			( ( AgentCollider )rigidBody ).SetColliding( true ); // a playing plan keeps its unit's body awake
		}

		/// <summary>
		/// The discarded casts throw if the schedule passes a graph or transition of another type.
		/// </summary>
		void OnTransition( object graph, Tick rule, object transition, SceneNode owner, object data )
		{
			_ = ( AgentActionSchedule )graph;
			_ = ( ScheduledAction )transition;
		}

		/// <summary>
		/// Flags are cleared whether or not anyone listens. Only with a subscriber is the goal
		/// checked against the live body and the schedule disabled.
		/// </summary>
		void OnFinish( object graph )
		{
			controller.ClearFlags();
			if ( Completed != null )
			{
				Phase phase = Phase.Active;
				Body body = rigidBody.GetBody();
				// A goal that is not met at zero elapsed time reports Done; otherwise the phase
				// stays Active.
				if ( !goal.TryEvaluate( default( TickInterval ), ref body ) )
					phase = Phase.Done;
				( ( SimulationGraph )simulation ).SetEnabled( false );
				Completed.Invoke( entity, phase );
			}
		}

		/// <summary>
		/// The goal is tested at the node's own elapsed time, using a copy of its stored body.
		/// </summary>
		bool IsGoal( ContactPair pair )
		{
			Body body = ( ( ContactNode )pair ).Value().GetState();
			return goal.TryEvaluate( ( ( ContactNode )pair ).Value().GetElapsed(), ref body );
		}

		/** Sets the goal to solve for and starts a new search. */
		public void SetGoal( IBattleRecord newGoal )
		{
			goal = newGoal;
			// Snapshot fills all five range fields at once, replacing any ranges from the previous
			// goal.
			goal.Snapshot( out distanceRange, out speedRange, out facingRange, out angleRange, out limits );
			if ( limits != null )
				controller.Gain = limits.X;
			else
				controller.Gain = 0f;
			// A new search starts right away, and the equality test in Solve decides whether any
			// work is redone.
			Solve();
		}

		/** Sets a goal that keeps the distance to the bound object between min and max. */
		public void AddContact( Binding binding, float min, float max )
		{
			_ = binding.Collider.Origin;
			// Only the collider's slot center and extent are copied; every other field of the body
			// keeps its default value.
			IVector2Source source = binding.Collider.GetBodyState().Slot;
			Body body = default( Body );
			body.Slot.Center = source.Center;
			body.Slot.Extent = source.Extent;

			PhysicsGoal contact = new PhysicsGoal( ref body );
			contact.Target = new ZeroBasedRange( min, max );
			// Exclusive mode makes Score compare the entity's facing with the direction to the
			// target, which must reach at least 0.85.
			contact.Alignment = new ModedRange( 0.85f, 1f, ModedRange.RangeMode.Exclusive );
			FloatPair facing = new FloatPair();
			// For example, max = 40 gives 55.
			facing.X = max + 15f;
			facing.Y = 0.1f;
			contact.MaxFacing = facing;
			SetGoal( contact );
		}

		/** Searches an input sequence for the current goal and queues it for playback. */
		public void Solve()
		{
			SimulationGraph graph = simulation;
			// A search is skipped when the goal is unchanged, steps are still queued and playback
			// is enabled.
			if ( goal.Equals( solvedGoal ) && graph.GetCount() > 0 && graph.IsEnabled() )
				return;

			solvedGoal = goal;
			ContactOrderComparer comparer = new ContactOrderComparer();
			// Wrap keys each node for duplicate detection through the comparer, Expand generates
			// successors, Score ranks them and IsGoal ends the search.
			PathSearch<ContactOrder, ContactPair> search = new PathSearch<ContactOrder, ContactPair>( ContactPair.Wrap, Expand, Score, IsGoal, comparer );

			// Expand writes both the body and the flags, so their live values are saved here and
			// restored after Seed.
			Body savedBody = rigidBody.GetBody();
			ThrustController.ThrustFlags savedFlags = controller.Flags;
			// The start node carries no group, which is why the playback loop skips nodes without
			// a scope.
			ContactPair start = new ContactPair( null, new ContactState( default( TickInterval ), rigidBody.GetBody(), controller.Flags, default( Vector2 ) ) );
			search.Seed( start, MaxIterations, 1e+09f );
			rigidBody.SetBody( savedBody );
			controller.Flags = savedFlags;
			// Old steps are dropped before the new path is queued.
			graph.Clear();

			List<ContactPair> path = search.FindPath();
			Tick rule = context.FrameCounter + new TickInterval( 1L ); // the first step, set now, plays from the next frame on
			// With no path there is nothing to play, so the search reports Idle and leaves the
			// seek flag to Finish.
			if ( path == null )
			{
				Finish( Phase.Idle );
				return;
			}

			bool started = false;
			// Steps run immediately up to and including the first one with a nonzero interval, and
			// later ones are scheduled at the accumulated tick. With intervals 0, 5, 5, the first
			// two run now, the third is queued at frame + 6, and the end action lands at frame +
			// 11.
			for ( int i = 0; i < path.Count; i++ )
			{
				ContactPair pair = path[ i ];
				if ( ( ( ContactNode )pair ).Scope() == null )
					continue;

				for ( int n = 0; n < ( ( ContactNode )pair ).Scope().GetLength(); n++ )
				{
					EntryStepView step = ( ScheduledActionItem )( ( ContactNode )pair ).Scope()[ n ];
					if ( !started )
					{
						step.Execute();
						if ( step.GetInterval() != TickInterval.Zero )
							started = true;
					}
					else
					{
						graph.Schedule( step.GetAction(), rule, TickInterval.Zero );
					}
					rule = rule + step.GetInterval();
				}
			}

			if ( started )
				simulation.CreateAction( rule, TickInterval.Zero ); // the playback ends once its last step has played for its time
			// Anything queued means playback is running, so the body is woken and the schedule
			// enabled.
			if ( graph.GetCount() > 0 )
			{
				OnStart( graph ); // the first step, set now, plays on an awake body
				graph.SetEnabled( true );
				return;
			}

			// Nothing was queued here, so this reports Active when no goal node was found and Idle
			// when one was.
			Finish( !search.IsFound() ? Phase.Active : Phase.Idle );
		}

		/** Stops the playback and clears the thrust input. */
		public void Reset()
		{
			// Clearing and disabling together stop both pending steps and any further callbacks.
			SimulationGraph graph = simulation;
			graph.Clear();
			graph.SetEnabled( false );
			controller.ClearFlags();
		}

		/// <summary>
		/// After clearing, a goal with limits turns seeking back on, so the entity keeps homing
		/// toward the destination.
		/// </summary>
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
			// All successors of a node steer toward the goal's position at that node's elapsed
			// time.
			goal.Evaluate( ( ( ContactNode )pair ).Value().GetElapsed(), out target );
			controller.Destination = target.GetSlot();

			// Each successor shares the index of the group that produced it.
			ContactPair[] successors = new ContactPair[ ( ( EntryCollection )entries ).GetLength() ];
			for ( int index = 0; index < ( ( EntryCollection )entries ).GetLength(); index++ )
			{
				// The body and flags are reset for every group, so each group starts from the
				// parent's state and not from its sibling's result.
				rigidBody.SetBody( ( ( ContactNode )pair ).Value().GetState() );
				controller.Flags = ( ( ContactNode )pair ).Value().GetFlags();
				ScheduledActionCollection group = ( ScheduledActionCollection )( ( EntryCollection )entries )[ index ];
				ulong elapsed = 0ul;

				for ( int i = 0; i < ( ( EntryGroupView )group ).GetLength(); i++ )
				{
					EntryStepView step = ( ScheduledActionItem )( ( EntryGroupView )group )[ i ];
					step.Execute();
					// Thrust, impulse and torque are computed once per step and then applied
					// unchanged on each of its ticks.
					ulong ticks = ( ulong )( long )step.GetInterval();
					if ( ticks > 0ul )
					{
						elapsed += ticks;
						Vector2 thrust = default( Vector2 );
						Vector2 impulse = default( Vector2 );
						float torque = 0f;
						controller.ComputeThrust( ref thrust, ref impulse, ref torque );
						while ( ticks-- > 0ul )
						{
							rigidBody.ApplyForce( thrust, default( Vector2 ) );
							rigidBody.ApplyTorque( torque );
							rigidBody.ApplyInput( controller.Input.Impulse );
							rigidBody.Step();
						}
					}
				}

				// The successor's elapsed time counts only this group's ticks, starting from zero.
				successors[ index ] = new ContactPair( group, new ContactState( new TickInterval( elapsed ), rigidBody.GetBody(), controller.Flags, default( Vector2 ) ) );
			}

			return successors;
		}

		/// <summary>
		/// X accumulates the time spent in the target node's group, and Y is replaced by a
		/// heuristic cost for the reached state.
		/// </summary>
		Coordinate Score( Coordinate score, ContactPair from, ContactPair to )
		{
			Coordinate result = score;
			result.X = result.X + ( float )( ( ContactNode )to ).Scope().GetInterval();

			Body state = ( ( ContactNode )to ).Value().GetState();
			Vector2 start = state.GetSlot().GetPosition();
			Body target;
			goal.Evaluate( ( ( ContactNode )to ).Value().GetElapsed(), out target );
			Vector2 targetPosition = target.GetPosition();

			float cost = 0f;
			Vector2 offset = targetPosition - start;
			float distance = offset.Length();
			bool near = false;
			if ( limits != null )
			{
				near = distance < limits.X;
				// Being far from the target while almost stationary, below a speed of 0.1, costs
				// StickForce.
				if ( !near && state.Velocity.Length() < 0.1f )
					cost += StickForce;
			}
			if ( distanceRange != null )
				cost += distanceRange.DistanceTo( distance ) * ContactStiffness;

			Vector2 velocity = state.Velocity;
			float speed = velocity.Length();
			// Zero-length vectors become zero directions, so these divisions never run on a zero
			// length.
			Vector2 heading = speed > 0f ? velocity / speed : Vector2.Zero;
			Vector2 direction = distance > 0f ? offset / distance : Vector2.Zero;
			IVector2Source slot = state.GetSlot();
			Vector2 facing = new Vector2( slot.DirX, slot.DirY );
			cost += System.Math.Abs( state.Angle ) * FrictionFactor;

			bool inRange = false;
			if ( distanceRange != null )
			{
				// The speed, angle and facing penalties apply only while the distance is inside
				// the accepted range.
				inRange = distanceRange.Contains( distance );
				if ( inRange )
				{
					if ( speedRange != null && !speedRange.Contains( speed ) )
						cost += speedRange.DistanceTo( speed ) * AttenuationWeight;

					if ( angleRange != null && !angleRange.Contains( state.Angle ) )
						cost += angleRange.DistanceTo( state.Angle ) * BounceWeight;

					if ( facingRange != null )
					{
						Vector2 look = state.GetFacing();
						float alignment;
						// Exclusive mode measures facing against the direction to the target,
						// while any other mode measures it against the target's own facing.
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
							cost += facingRange.DistanceTo( alignment ) * LimitWeight;
					}
				}
			}

			// Outside both the near zone and the range, misalignment costs (1 - dot) times the
			// weight. A perpendicular heading adds 10, and facing directly away adds 2 × 450 =
			// 900, so turning toward the target dominates.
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
				// Near the target or in range, only excess speed is charged; for example, speed 3
				// with a limit of 2 adds 17.
				cost += ( speed - limits.Y ) * EdgeForce;
			}

			result.Y = cost;
			return result;
		}

		/** State reached after simulating a group of transitions. */
		public sealed class ContactState
		{
			TickInterval elapsed;
			Body state;
			ThrustController.ThrustFlags flags;
			/// <summary>
			/// Every state built in this class stores a zero offset.
			/// </summary>
			Vector2 offset;

			public ContactState( TickInterval elapsed, Body state, ThrustController.ThrustFlags flags, Vector2 offset )
			{
				this.elapsed = elapsed;
				this.state = state;
				this.flags = flags;
				this.offset = offset;
			}

			public TickInterval GetElapsed()
			{
				return elapsed;
			}

			public Body GetState()
			{
				return state;
			}

			public ThrustController.ThrustFlags GetFlags()
			{
				return flags;
			}

			public Vector2 GetOffset()
			{
				return offset;
			}
		}

		/** Orders search states by angle, slot and velocity. */
		public sealed class ContactOrder : IComparable<ContactOrder>
		{
			public ContactState State;

			public ContactOrder( ContactPair pair )
			{
				State = ( ( ContactNode )pair ).Value();
			}

			/// <summary>
			/// States are ordered by body angle first, then by slot hash. Among states equal on
			/// both, any velocity difference returns 1 and equal velocities return 0.
			/// </summary>
			public int CompareTo( ContactOrder other )
			{
				if ( State.GetState().Angle > other.State.GetState().Angle )
					return 1;
				if ( State.GetState().Angle < other.State.GetState().Angle )
					return -1;

				int result = State.GetState().GetSlot().GetHashCode().CompareTo( other.State.GetState().GetSlot().GetHashCode() );
				if ( result != 0 )
					return result;

				if ( ( State.GetState().Velocity - other.State.GetState().Velocity ).LengthSquared() > 0f )
					return 1;
				return 0;
			}
		}

		public sealed class ContactOrderComparer : IEqualityComparer<ContactOrder>
		{
			public ContactOrderComparer()
			{
			}

			/// <summary>
			/// Two states count as duplicates only when their angle, slot hash and velocity all
			/// match.
			/// </summary>
			public bool Equals( ContactOrder a, ContactOrder b )
			{
				return a.CompareTo( b ) == 0;
			}

			public int GetHashCode( ContactOrder a )
			{
				// Equal states share an angle and a slot, so this hash agrees with Equals.
				Body state = a.State.GetState();
				return state.Angle.GetHashCode() ^ state.GetSlot().GetHashCode();
			}
		}

		public sealed class ContactPair : ScheduledActionList<ContactState>
		{
			public ContactPair( ScheduledActionCollection group, ContactState state ) : base( group, state )
			{
			}

			/// <summary>
			/// Wraps a node in the key the search uses to find duplicates.
			/// </summary>
			public static ContactOrder Wrap( ContactPair pair )
			{
				return new ContactOrder( pair );
			}
		}
	}
}
