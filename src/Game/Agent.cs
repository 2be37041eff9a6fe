/*
 * Agent holds an actor's configuration: sprite, physics body, contact filter set, damping values
 * and an enabled flag. CreateInteraction gives it a new AgentCollider for each interaction. The
 * collider waits for entity events: model placement stores the binding, and activation copies the
 * model's pose and body and starts colliding. Colliding attaches per-phase handlers to the binding
 * (input zeroes steering and raises Steering, physics applies it, logic steps the body). Collision
 * stops after idle steps or an empty scene; the handler detach is deferred, and contacts or
 * triggers restart it. Overlapping agent colliders are pushed apart, weighted by mass.
 */
using Geometry;

namespace Game
{
	public abstract class Interaction
	{
		abstract public Entity CreateInteraction(EntityEvents events);
	}

	public class Agent : Interaction, IDescribable
	{
		public string Name;

		[RenderProperty]
		[Microsoft.Xna.Framework.Content.ContentSerializerIgnoreAttribute]
		public readonly Sprite Sprite;

		private bool isEnabled;

		private DefaultFilter physicsBody;

		/// <summary>
		/// Protected so ContentAgent.LoadContent can replace it; CanCollideWith compares these sets
		/// between two agents.
		/// </summary>
		protected FilterSet<Binding> contacts;

		private float linearDamping = 0.00025f;

		private float angularDamping = 0.001f;


		public Agent()
		{
		}

		/// <summary>
		/// Sprite is readonly, so this is the only place it gets a value; the parameterless
		/// constructor leaves it at its default.
		/// </summary>
		public Agent(ref Sprite sprite, DefaultFilter body, FilterSet<Binding> contacts)
		{
			Sprite = sprite;
			physicsBody = body;
			this.contacts = contacts;
		}

		/// <summary>
		/// Returns Heal for every agent, whatever its configuration.
		/// </summary>
		public AbilityKind Category()
		{
			return AbilityKind.Heal;
		}

		public string Label()
		{
			return Name;
		}

		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(Optional = true)]
		[PhysicsProperty]
		public float LinearDamping
		{
			get { return linearDamping; }
			set { linearDamping = value; }
		}

		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(Optional = true)]
		[PhysicsProperty]
		public float AngularDamping
		{
			get { return angularDamping; }
			set { angularDamping = value; }
		}

		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(Optional = true)]
		[EditorOnly]
		public bool IsEnabled
		{
			get { return isEnabled; }
			set { isEnabled = value; }
		}

		public DefaultFilter GetPhysicsBody()
		{
			return physicsBody;
		}

		public void SetPhysicsBody(DefaultFilter value)
		{
			physicsBody = value;
		}

		[Microsoft.Xna.Framework.Content.ContentSerializerIgnoreAttribute]
		public FilterSet<Binding> Contacts
		{
			get { return contacts; }
		}

		/// <summary>
		/// Each call builds a separate collider, so one agent can back several live colliders that
		/// share its body and contacts.
		/// </summary>
		override public Entity CreateInteraction(EntityEvents events)
		{
			return new AgentCollider(this, events);
		}
	}

	public sealed class ContentAgent : Agent
	{
		public string AssetName;

		public ContentAgent()
		{
		}

		/// <summary>
		/// Must run before colliders compare Contacts, since it replaces the filter set with the
		/// template registered under AssetName.
		/// </summary>
		public void LoadContent()
		{
			contacts = UnitFactory.GetTemplate(AssetName);
		}
	}


	public sealed class AgentCollider : IRenderer
	{
		/// <summary>
		/// Only Suspended is ever tested (in OnContact); Active and Resting just record why
		/// collision last started or stopped.
		/// </summary>
		enum CollisionState
		{
			Active,
			Resting,
			Suspended
		}

		public readonly Agent agent;

		public readonly SteeringParams steering = new SteeringParams();

		/// <summary>Raised each frame while the body collides, once the steering input is reset and before it is applied: what writes the input (a played plan's thrust controller).</summary>
		public event SceneNode.NodeHandler Steering;

		/// <summary>
		/// Set by OnModelPlaced and read by activation, SetColliding, SyncTransform and OnStep, so
		/// placement has to come first.
		/// </summary>
		private Binding binding;

		private bool colliding;

		private bool resetScheduled;

		private AgentCollider.CollisionState state;

		private readonly ActorVisibilityHandler contactHandler;

		private readonly PhysicalCallback triggerHandler;

		private bool handlersAttached;

		/// <summary>
		/// Counts consecutive logic steps in which the body had zero linear and angular velocity.
		/// </summary>
		private int idleFrames;


		/// <summary>
		/// contactHandler is created once so that the same delegate instance can later be added and
		/// removed from the scene.
		/// </summary>
		public AgentCollider(Agent owner, EntityEvents events) : base(owner.Sprite)
		{
			agent = owner;
			events.AddModelPlacedListener(new UnitCallback(OnModelPlaced));

			contactHandler = new ActorVisibilityHandler(OnContact);
			triggerHandler = new PhysicalCallback(OnTrigger);

			AddTriggerHandler(triggerHandler);

			events.AddActivatedListener(new UnitCallback(OnActivated));
			events.AddReleasedListener(new UnitCallback(OnReleased));
		}

		public Binding GetUnit()
		{
			return binding;
		}

		/// <summary>
		/// Detaches the handlers directly and clears resetScheduled, so an already queued
		/// ResetCollision becomes a no-op.
		/// </summary>
		private void OnReleased(Binding source)
		{
			if (handlersAttached)
			{
				binding.RemoveHandler(UpdateScheduler.UpdatePhase.Input, new SceneNode.NodeHandler(ResetSteering));
				binding.RemoveHandler(UpdateScheduler.UpdatePhase.Physics, new SceneNode.NodeHandler(ApplySteering));
				binding.RemoveHandler(UpdateScheduler.UpdatePhase.Logic, new SceneNode.NodeHandler(OnStep));

				handlersAttached = false;
			}

			resetScheduled = false;
			colliding = false;
		}

		/// <summary>
		/// The transform is synced first, so the body starts from the model's current pose before
		/// collision begins.
		/// </summary>
		private void OnActivated(Binding source)
		{
			SyncTransform();
			base.SetPhysicsBody(agent.GetPhysicsBody());

			SetColliding(true);
		}

		private void OnModelPlaced(Binding source)
		{
			binding = source;
		}

		/// <summary>
		/// The handler unsubscribes itself after resuming, so a suspension is ended by one contact
		/// only.
		/// </summary>
		private void OnContact(Actor scene, CollisionShape contact, bool began)
		{
			if (state == AgentCollider.CollisionState.Suspended)
			{
				SetColliding(true);
				scene.RemoveStateChanged(contactHandler);
			}
		}

		public Body GetBodyState()
		{
			return bodyState;
		}

		private void OnTrigger(Entity other)
		{
			if (colliding)
			{
				return;
			}

			SetColliding(true);
		}

		/// <summary>
		/// Copies only the X/Z rotation terms and the X/Z translation from the model's world
		/// matrix, leaving the Y row and column of the body frame untouched, then refreshes bounds.
		/// </summary>
		public unsafe void SyncTransform()
		{
			fixed (Microsoft.Xna.Framework.Matrix* frame = &bodyState.Frame)
			{
				fixed (Microsoft.Xna.Framework.Matrix* world = &binding.Model.Second.WorldTransform)
				{
					frame->M11 = world->M11;
					frame->M13 = world->M13;
					frame->M31 = world->M31;
					frame->M33 = world->M33;
					frame->M41 = world->M41;
					frame->M43 = world->M43;
				}
			}

			base.UpdateBounds();
		}

		public bool IsCollidingNow()
		{
			return colliding;
		}

		/// <summary>
		/// Repeated calls with the current value return early. Turning on also clears
		/// resetScheduled: if a stop queued ResetCollision and collision restarts before it runs,
		/// that deferred call finds the flag false and leaves the handlers attached.
		/// </summary>
		public void SetColliding(bool value)
		{
			if (colliding == value)
			{
				return;
			}

			colliding = value;

			if (value)
			{
				state = AgentCollider.CollisionState.Active;

				if (!handlersAttached)
				{
					binding.AddHandler(UpdateScheduler.UpdatePhase.Input, new SceneNode.NodeHandler(ResetSteering));
					binding.AddHandler(UpdateScheduler.UpdatePhase.Physics, new SceneNode.NodeHandler(ApplySteering));
					binding.AddHandler(UpdateScheduler.UpdatePhase.Logic, new SceneNode.NodeHandler(OnStep));
				}

				handlersAttached = true;
				resetScheduled = false;
			}
			else
			{
				// Before stopping, the body's frame is written back to the model so the scene
				// keeps the last simulated pose.
				binding.Model.Second.SetLocalTransform(ref bodyState.Frame);

				if (!resetScheduled)
				{
					// Handler removal is deferred to the context queue; until it runs, the
					// handlers stay attached.
					binding.Context.QueueBehavior(new SceneManager.DeferredAction(ResetCollision));
					resetScheduled = true;
				}
			}
		}

		/// <summary>
		/// Force and torque are zeroed before raising Steering, so subscribers write fresh values
		/// each frame; with no subscriber a zero force is applied.
		/// </summary>
		private void ResetSteering(SceneNode source)
		{
			steering.Force.X = 0f;
			steering.Force.Y = 0f;
			steering.Torque = 0f;

			if (Steering != null)
			{
				Steering(source);
			}
		}

		/// <summary>
		/// Casts the source to Binding and steers that binding's collider, so it relies on being
		/// registered on a Binding.
		/// </summary>
		private void ApplySteering(SceneNode source)
		{
			Binding current = (Binding)source;
			AgentCollider target = current.Collider;

			target.ApplyForce(steering.Force, default(Microsoft.Xna.Framework.Vector2));
			target.ApplyTorque(steering.Torque);
		}

		/// <summary>
		/// When the agent is enabled and the scene has no active members, collision stops and waits
		/// for a contact. Otherwise the body steps; idle steps don't write back, and the third
		/// consecutive one (counts 1, 2, 3 &gt; 2) stops collision as Resting. A moving step writes
		/// the frame to the model and resets the count.
		/// </summary>
		private void OnStep(SceneNode source)
		{
			var scene = binding.Model.Second;

			if (agent.IsEnabled && scene.GetActiveCount() == 0)
			{
				SetColliding(false);
				// Set after SetColliding(false), since that call leaves state unchanged when
				// turning off.
				state = AgentCollider.CollisionState.Suspended;
				scene.AddStateChanged(contactHandler);

				return;
			}

			base.Step();

			var current = GetBodyState();
			var velocity = current.Velocity;

			if (velocity.LengthSquared() == 0 && GetBodyState().AngularVelocity == 0)
			{
				idleFrames++;

				if (idleFrames > 2)
				{
					SetColliding(false);
					state = AgentCollider.CollisionState.Resting;
				}

				return;
			}

			scene.SetLocalTransform(ref bodyState.Frame);
			idleFrames = 0;
		}

		private static void ComposeMatrix(ref Microsoft.Xna.Framework.Matrix frame, ref Microsoft.Xna.Framework.Matrix world, out Microsoft.Xna.Framework.Matrix result)
		{
			result = new Microsoft.Xna.Framework.Matrix(frame.M11, 0, frame.M13, 0, world.M21, world.M22, world.M23, world.M24, frame.M31, 0, frame.M33, 0, frame.M41, world.M42, frame.M43, 1);
		}

		/// <summary>
		/// Acts only while a reset is still pending, so a restart or release in between cancels it.
		/// </summary>
		internal void ResetCollision()
		{
			if (resetScheduled)
			{
				binding.RemoveHandler(UpdateScheduler.UpdatePhase.Input, new SceneNode.NodeHandler(ResetSteering));
				binding.RemoveHandler(UpdateScheduler.UpdatePhase.Physics, new SceneNode.NodeHandler(ApplySteering));
				binding.RemoveHandler(UpdateScheduler.UpdatePhase.Logic, new SceneNode.NodeHandler(OnStep));

				resetScheduled = false;
				handlersAttached = false;
				colliding = false;
			}
		}

		/// <summary>
		/// Non-agent entities are always accepted; two agents collide only if their contact sets
		/// are compatible.
		/// </summary>
		override public bool CanCollideWith(Entity other)
		{
			AgentCollider collider = other as AgentCollider;

			if (collider == null)
			{
				return true;
			}

			if (!agent.Contacts.IsCompatibleWith(collider.agent.Contacts))
			{
				return false;
			}

			return true;
		}

		private void Log(string message)
		{
			Logger.Write("Collsiion[" + GetUnit() + "] " + message);
		}

		/// <summary>
		/// Supplies ResolveOverlap only for agent-to-agent pairs with no fallback handler;
		/// otherwise null.
		/// </summary>
		override public System.Action<Entity> GetCollisionHandler(Entity other, System.Action<Entity> fallback)
		{
			if (!(other is AgentCollider))
			{
				return null;
			}

			if (fallback != null)
			{
				return null;
			}

			return new System.Action<Entity>(ResolveOverlap);
		}

		/// <summary>
		/// Runs only if the other binding is active. With radii 1 and 1 at distance 1.5, overlap is
		/// 0.5; masses 2 and 2 give impulse 2·2·0.5/4 = 0.5, so each moves 0.25 apart, closing the
		/// overlap. In general the heavier body moves less; coincident centres use UnitX as the
		/// normal.
		/// </summary>
		private void ResolveOverlap(Entity other)
		{
			var position = Origin;
			var radius = GetPhysicsBody().Radius;

			var collider = (AgentCollider)other;
			var contacts = collider.GetUnit();

			if (contacts.IsActive())
			{
				var offset = collider.Origin - position;
				var distanceSquared = offset.LengthSquared();
				var otherRadius = collider.GetPhysicsBody().Radius;
				var combined = radius + otherRadius;

				if (distanceSquared < combined * combined)
				{
					var distance = (float)System.Math.Sqrt(distanceSquared);
					var overlap = combined - distance;

					var mass = base.GetMass();
					var otherMass = collider.GetMass();
					var totalMass = mass + otherMass;

					var normal = distance > 0 ? offset / distance : Microsoft.Xna.Framework.Vector2.UnitX;
					var impulse = mass * otherMass * overlap / totalMass;
					var share = -impulse / mass;
					var otherShare = impulse / otherMass;

					var push = normal * share;
					var otherPush = normal * otherShare;

					Translate(push);
					collider.Translate(otherPush);
				}
			}
		}
	}

	/// <summary>
	/// Reports every other item as after it and none as before it.
	/// </summary>
	public sealed class RejectAllFilter : IOrderable
	{
		public RejectAllFilter()
		{
		}

		public bool IsBefore(IOrderable other)
		{
			return false;
		}

		public bool IsAfter(IOrderable other)
		{
			return true;
		}
	}

	/// <summary>
	/// Equals is the inherited reference check, so IsBefore is true only for this same instance and
	/// IsAfter for every other.
	/// </summary>
	public sealed class EqualsFilter : IOrderable
	{
		public EqualsFilter()
		{
		}

		public bool IsBefore(IOrderable other)
		{
			return Equals(other);
		}

		public bool IsAfter(IOrderable other)
		{
			return !Equals(other);
		}
	}
}
