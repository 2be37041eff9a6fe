namespace Game
{
	public abstract class Interaction
	{
		abstract public Entity CreateInteraction(EntityEvents events);
	}

	public class Agent : Interaction, IDescribable
	{
		public string Label2;

		[RenderProperty]
		[Microsoft.Xna.Framework.Content.ContentSerializerIgnoreAttribute]
		public readonly Sprite Sprite;

		private bool isEnabled;

		private DefaultFilter physicsBody;

		protected Observable<Binding> observable;

		private float linearDamping = 0.00025f;

		private float angularDamping = 0.001f;


		public Agent()
		{
		}

		public Agent(ref Sprite sprite, DefaultFilter body, Observable<Binding> contacts)
		{
			Sprite = sprite;
			physicsBody = body;
			observable = contacts;
		}

		public AbilityKind Category()
		{
			return AbilityKind.Heal;
		}

		public string Label()
		{
			return Label2;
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
		public Observable<Binding> Contacts
		{
			get { return observable; }
		}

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

		public void LoadContent()
		{
			observable = UnitFactory.GetTemplate(AssetName);
		}
	}


	public sealed class AgentCollider : IRenderer
	{
		enum CollisionState
		{
			Active,
			Resting,
			Suspended
		}

		public readonly Agent agent;

		public readonly SteeringParams sharedPosition = new SteeringParams();

		private Binding binding;

		private bool colliding;

		private bool resetScheduled;

		private AgentCollider.CollisionState state;

		private readonly ContactHandler contactHandler;

		private readonly TriggerHandler triggerHandler;

		private bool handlersAttached;

		private int idleFrames;


		public AgentCollider(Agent owner, EntityEvents events) : base(owner.Sprite)
		{
			agent = owner;
			events.AddRemovedListener(new UnitCallback(OnRemoved));

			contactHandler = new ContactHandler(OnContact);
			triggerHandler = new TriggerHandler(OnTrigger);

			AddTriggerHandler(triggerHandler);

			events.AddDestroyedListener(new UnitCallback(OnDestroyed));
			events.AddUpdatedListener(new UnitCallback(OnUpdated));
		}

		public Binding GetContacts()
		{
			return binding;
		}

		private void OnUpdated(Binding source)
		{
			if (handlersAttached)
			{
				binding.RemovePreUpdateHandler(new IEntity.StepHandler(ResetSteering));
				binding.RemoveUpdateHandler(new IEntity.StepHandler(ApplySteering));
				binding.RemovePostUpdateHandler(new IEntity.StepHandler(OnStep));

				handlersAttached = false;
			}

			resetScheduled = false;
			colliding = false;
		}

		private void OnDestroyed(Binding source)
		{
			SyncTransform();
			base.SetPhysicsBody(agent.GetPhysicsBody());

			SetColliding(true);
		}

		private void OnRemoved(Binding source)
		{
			binding = source;
		}

		private void OnContact(SceneTransform scene, ContactInfo contact, bool began)
		{
			if (state == AgentCollider.CollisionState.Suspended)
			{
				SetColliding(true);
				scene.RemoveContactHandler(contactHandler);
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

		public unsafe void SyncTransform()
		{
			fixed (IVector2Source* viewMatrix = &bodyState.Frame)
			{
				fixed (Microsoft.Xna.Framework.Matrix* projectionMatrix = &binding.get_Tracker().Scene.World)
				{
					viewMatrix->M11 = projectionMatrix->M11;
					viewMatrix->M13 = projectionMatrix->M13;
					viewMatrix->M31 = projectionMatrix->M31;
					viewMatrix->M33 = projectionMatrix->M33;
					viewMatrix->M41 = projectionMatrix->M41;
					viewMatrix->M43 = projectionMatrix->M43;
				}
			}

			base.UpdateBounds();
		}

		public bool IsCollidingNow()
		{
			return colliding;
		}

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

				binding.AddPreUpdateHandler(new IEntity.StepHandler(ResetSteering));
				binding.AddUpdateHandler(new IEntity.StepHandler(ApplySteering));
				binding.AddPostUpdateHandler(new IEntity.StepHandler(OnStep));

				handlersAttached = true;
				resetScheduled = false;
			}
			else
			{
				binding.get_Tracker().Scene.Apply(ref bodyState.Frame);

				if (!resetScheduled)
				{
					binding.Scheduler.Enqueue(new DeferredAction(ResetCollision));
					resetScheduled = true;
				}
			}
		}

		private void ResetSteering(IEntity source)
		{
			sharedPosition.Position.X = 0f;
			sharedPosition.Position.Y = 0f;
			sharedPosition.Speed = 0f;
		}

		private void ApplySteering(IEntity source)
		{
			Binding current = (Binding)source;
			AgentCollider target = current.get_AsAttachable();

			target.ApplyForce(sharedPosition.Position, default(Microsoft.Xna.Framework.Vector2));
			target.ApplyTorque(sharedPosition.Speed);
		}

		private void OnStep(IEntity source)
		{
			var scene = binding.get_Tracker().Scene;

			if (agent.IsEnabled && scene.GetContactCount() == 0)
			{
				SetColliding(false);
				state = AgentCollider.CollisionState.Suspended;
				scene.AddContactHandler(contactHandler);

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

			scene.Apply(ref bodyState.Frame);
			idleFrames = 0;
		}

		private static void ComposeMatrix(ref IVector2Source frame, ref Microsoft.Xna.Framework.Matrix world, out Microsoft.Xna.Framework.Matrix result)
		{
			result = new Microsoft.Xna.Framework.Matrix(frame.M11, 0, frame.M13, 0, world.M21, world.M22, world.M23, world.M24, frame.M31, 0, frame.M33, 0, frame.M41, world.M42, frame.M43, 1);
		}

		internal void ResetCollision()
		{
			if (resetScheduled)
			{
				binding.RemovePreUpdateHandler(new IEntity.StepHandler(ResetSteering));
				binding.RemoveUpdateHandler(new IEntity.StepHandler(ApplySteering));
				binding.RemovePostUpdateHandler(new IEntity.StepHandler(OnStep));

				resetScheduled = false;
				handlersAttached = false;
				colliding = false;
			}
		}

		override public bool CanCollideWith(Entity other)
		{
			AgentCollider collider = other as AgentCollider;

			if (collider == null)
			{
				return true;
			}

			if (!agent.Contacts.Overlaps(collider.agent.Contacts))
			{
				return false;
			}

			return true;
		}

		private void Log(string message)
		{
			Logger.Write("Collsiion[" + GetContacts() + "] " + message);
		}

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

		private void ResolveOverlap(Entity other)
		{
			var position = GetCenter();
			var radius = GetPhysicsBody().Radius;

			var collider = (AgentCollider)other;
			var contacts = collider.GetContacts();

			if (contacts.IsActive())
			{
				var offset = collider.GetCenter() - position;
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

					var normal = offset / distance;
					var impulse = totalMass * overlap;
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
