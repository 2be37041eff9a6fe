/*
 * Defines the mission and unit-binding types for a battle simulation. Binding ties a unit's scene
 * node to its parts and moves through Created, Attached, Closing and Disposed, raising global and
 * per-unit events at each step. MovingBody is a target selector that gathers active bindings
 * passing its filters into an observed list, and links or unlinks itself with the world as its
 * speed changes. Attachment keeps a binding reference that is cleared when the released event
 * fires. TriggerOnce runs a mission definition through battle commands once, and MissionBase
 * reports status changes to subscribers.
 */
using Geometry;

namespace Game
{
    public abstract class MissionBase
    {

        private readonly Id<MissionBase> id;

        protected readonly SceneNode context;

        protected readonly IBattleCommands target;

        private Stage status;

        /// <summary>
        /// Starts with an empty delegate, so SetStatus can raise the event without a null check
        /// even when no one has subscribed.
        /// </summary>
        public event System.Action
            <MissionBase,
                Stage> StatusChanged = delegate { };


        public abstract void Begin();

        public abstract void End();

        /// <summary>
        /// Stores the stage before raising StatusChanged, so a handler that reads Status sees the
        /// new stage. The event is raised even when the stage is unchanged.
        /// </summary>
        protected void SetStatus(
            Stage stage)
        {
            status = stage;
            StatusChanged(this, stage);
        }

        public Stage Status
        {
            get
            {
                return status;
            }
        }

        /// <summary>
        /// Prefixes the message with "Mission" and the id's text so that log lines can be told
        /// apart by mission.
        /// </summary>
        protected void LogMission(
            string message)
        {
            Logger.Log("Mission" + id.ToString() + ": " + message);
        }
    }

    public sealed class MissionDefinition
    {
        public Binding Link;

        public string Title;

        public MissionDefinition.Phase CurrentPhase;

        public enum Phase
        {
            Pending,
            Active,
            Done
        }
    }

    public sealed class TriggerOnce
    {
        private bool fired;

        private MissionDefinition definition;

        public TriggerOnce(
            MissionDefinition definition)
        {
            this.definition = definition;
        }

        /// <summary>
        /// Runs the definition at most once per instance. Later calls do nothing, even if the
        /// condition is true again.
        /// </summary>
        public void Trigger(
            IBattleCommands commands, bool condition)
        {
            if
            (
                !condition ||
                    (
                        fired)
            )
            {
                return;
            }
            // The flag is set before Execute runs. If Execute throws, the trigger still counts as
            // fired and will not retry.
            fired = true;
            commands.Execute(
                definition);
        }
    }

    public sealed class EntityFactory
    {
        public EmptyResult Create(
            EntityEvents events)
        {
            return null;
        }
    }

    public sealed class EmptyResult
    {
    }

    /// <summary>
    /// Target selector that adds each active unit it attaches to into the mover list. A unit
    /// already in that list is then rejected as a target.
    /// </summary>
    public sealed class MovingBody : TargetSelectorBase
    {
        private EntityLinks world;

        public readonly ObservedTargetList mover;

        /// <summary>
        /// Optional veto on movement, given this body and the unit role's privileges, which may be
        /// null. When it is unset, no unit is rejected on this ground.
        /// </summary>
        public System.Func
            <MovingBody,
                IOrderable, bool> CanMove;

        public MovingBody(
            Binding binding,
            EntityLinks world,
            Microsoft.Xna.Framework.Vector2 position)
            : base(position)
        {
            mover = new ObservedTargetList(binding);
            this.world = world;
            // A default filter is installed here, so base.IsValidTarget always has a filter to
            // apply after the checks in this class.
            base.SetFilter(new DefaultFilter());
        }

        public float Speed
        {
            get
            {
                return base.GetMotion().Speed;
            }
            // A change to zero speed unlinks the body from the world. A change to any other speed
            // links it only when LayerKey is null. Setting the current speed again does nothing,
            // so link and unlink are not repeated.
            set
            {
                if
                (
                    base.GetMotion().Speed == value)
                {
                    return;
                }
                base.GetMotion().Speed = value;
                if
                (
                    value == 0.0f
                )
                {
                    world.Unlink(this);
                    return;
                }
                if (LayerKey == null) world.Link(this);
            }
        }

        /// <summary>
        /// Filters in order and rejects an entity that is not an AgentCollider, has no unit, has an
        /// inactive unit, is already in mover, or is vetoed by CanMove. Any entity that passes all
        /// of these goes on to the base filter.
        /// </summary>
        public override bool IsValidTarget(
            Entity entity)
        {
            AgentCollider collider =
                entity as AgentCollider;
            if
            (
                collider ==
                    null
            )
            {
                return false;
            }
            if
            (
                collider.GetUnit() ==
                    null
            )
            {
                return false;
            }
            Binding binding =
                collider.GetUnit();
            if
            (
                !binding.IsActive()
            )
            {
                return false;
            }
            if
            (
                mover.Contains(
                    binding)
            )
            {
                return false;
            }
            if
            (
                CanMove !=
                    null
            )
            {
                Role role =
                    binding.Role;
                // A unit with no role passes null privileges to CanMove, so the callback must
                // handle null.
                IOrderable privileges =
                    role == null ? null : role.GetPrivileges();
                if
                (
                    !CanMove(this, privileges)
                )
                {
                    return false;
                }
            }
            return base.IsValidTarget(entity);
        }

        /// <summary>
        /// Adds an active unit to mover as a side effect and always returns null, whether or not
        /// anything was added.
        /// </summary>
        public override System.Action
            <Entity> TryAttach(
            Entity entity,
            System.Action
            <Entity> onDone)
        {
            AgentCollider collider =
                entity as AgentCollider;
            if
            (
                collider !=
                    null
            )
            {
                Binding binding =
                    collider.GetUnit();
                if
                (
                    binding != null &&
                    binding.IsActive()
                )
                {
                    mover.Add(
                        binding);
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Holds a reference to a target binding and clears it when the target's released event fires,
    /// so the reference does not outlive the unit.
    /// </summary>
    public sealed class Attachment
    {
        private Binding target;

        public Attachment()
        {
        }

        public Attachment(
            Binding target)
        {
            Target = target;
        }

        /// <summary>
        /// Also subscribes to the owner's released event, so that releasing the owner clears the
        /// target as well.
        /// </summary>
        public Attachment(
            Binding target, Binding owner)
        {
            owner.Events.AddReleasedListener(
                new UnitCallback(
                    OnOwnerReleased));
            Target = target;
        }

        /// <summary>
        /// Unsubscribes from the target before clearing it, so that a later release of the target
        /// does not call back into this attachment.
        /// </summary>
        private void OnOwnerReleased(
            Binding binding)
        {
            if
            (
                target !=
                    null
            )
            {
                target.Events.RemoveReleasedListener(
                    new UnitCallback(
                        OnTargetReleased));
            }
            target = null;
        }

        private void OnTargetReleased(
            Binding binding)
        {
            target = null;
        }

        public Binding Target
        {
            get
            {
                return target;
            }
            // Moves the released listener from the old target to the new one. Assigning the same
            // binding again returns early, so the listener is not added twice.
            set
            {
                if
                (
                    target ==
                        value)
                {
                    return;
                }
                if
                (
                    target !=
                        null
                )
                {
                    target.Events.RemoveReleasedListener(
                        new UnitCallback(
                            OnTargetReleased));
                }
                target = value;
                if
                (
                    target !=
                        null
                )
                {
                    target.Events.AddReleasedListener(
                        new UnitCallback(
                            OnTargetReleased));
                }
            }
        }

        public void Detach()
        {
            if
            (
                target !=
                    null
            )
            {
                target.Events.RemoveReleasedListener(
                    new UnitCallback(
                        OnTargetReleased));
            }
            target = null;
        }
    }

    /// <summary>
    /// Lifecycle: a new binding is Created, Activate moves it to Attached, Release moves it to
    /// Closing, and Dispose moves it to Disposed. Activate also accepts Closing, so a released
    /// binding can be activated again.
    /// </summary>
    public sealed class Binding : SceneNode, System.IDisposable
    {
        private enum BindingState
        {
            Created,
            Attached,
            Closing,
            Disposed
        }

        /// <summary>
        /// When set, Release and CompleteRelease stop in an attached debugger each time they run.
        /// </summary>
        public bool BreakOnRelease;

        private Binding.BindingState state;

        private SimulationHost scope;

        private Binding parent;

        private ICombatant template;

        private EntityEvents events;

        private IUnitPair model;

        private IThrustHost thrustHost;

        private IUnitHandle health;

        private ItemSequence orders;

        private Entity entity;

        private Cargo cargo;

        private Cargo onExit;

        private Role role;
        public Binding(
            SimulationHost scope,
            Binding parent,
            ICombatant template,
            EntityEvents events,
            IUnitPair model,
            IThrustHost thrustHost,
            IUnitHandle health,
            ItemSequence orders,
            Entity entity,
            Cargo cargo)
            : base(scope.GetWorld().Bounds())
        {
            this.parent = parent;
            state = Binding.BindingState.Created;
            this.scope = scope;
            this.template = template;
            this.events = events;
            this.model = model;
            this.thrustHost = thrustHost;
            this.health = health;
            this.orders = orders;
            this.entity = entity;
            this.cargo = cargo;
        }

        /// <summary>
        /// A binding counts as active both before activation (Created) and after it (Attached). It
        /// is not active in the Closing or Disposed states.
        /// </summary>
        public bool IsActive()
        {
            if
            (
                state == Binding.BindingState.Attached
            )
            {
                return true;
            }
            return state == Binding.BindingState.Created;
        }

        public void Activate()
        {
            Guard.Require(
                state ==
                    Binding.BindingState.Closing ||
                    state ==
                        Binding.BindingState.Created);
            // The state is set before any event is raised, so handlers already see IsActive as
            // true. Events go out in this order: global activating, the unit's own activated, then
            // global activated.
            state = Binding.BindingState.Attached;
            GlobalEvents.RaiseActivating(this);
            Events.RaiseActivated(this);
            GlobalEvents.RaiseActivated(this);
        }

        /// <summary>
        /// Valid only after a release has finished (Closing). It raises the disposed events, drops
        /// the parent link and disposes the scene entity.
        /// </summary>
        public void Dispose()
        {
            Guard.Require(
                state ==
                    Binding.BindingState.Closing);
            state = Binding.BindingState.Disposed;
            GlobalEvents.RaiseDisposed(
                this);
            // The per-unit disposed event is raised only when an events object exists. The global
            // event is always raised.
            if
            (
                Events !=
                    null
            )
            {
                Events.RaiseDisposed(
                    this);
            }
            parent = null;
            base.DisposeEntity();
        }

        /// <summary>
        /// Returns quietly if the binding is already Closing. It requires Attached or Created. When
        /// a world exists, the real work is queued on it as a deferred action, so it runs later and
        /// not inside the current call.
        /// </summary>
        public void Release()
        {
            if
            (
                BreakOnRelease)
            {
                System.Diagnostics.Debugger.Break();
            }
            if
            (
                state ==
                    Binding.BindingState.Closing)
            {
                return;
            }
            Guard.Require(
                state ==
                    Binding.BindingState.Attached || state ==
                        Binding.BindingState.Created);
            if
            (
                scope.GetWorld() !=
                    null
            )
            {
                scope.GetWorld().QueueBehavior(
                    new SceneManager.DeferredAction(
                        CompleteRelease));
                return;
            }
            CompleteRelease();
        }

        /// <summary>
        /// The released events are raised only for a binding that was Attached, so releasing a
        /// binding that was never activated raises none. In every case the state becomes Closing,
        /// the scene node is released and the binding is handed to template.Join.
        /// </summary>
        private void CompleteRelease()
        {
            if
            (
                BreakOnRelease)
            {
                System.Diagnostics.Debugger.Break();
            }
            if
            (
                state ==
                    Binding.BindingState.Attached)
            {
                GlobalEvents.RaiseReleasing(
                    this);
                Events.RaiseReleased(
                    this);
                GlobalEvents.RaiseReleased(
                    this);
            }
            state = Binding.BindingState.Closing;
            base.Release();
            template.Join(this);
        }

        /// <summary>
        /// Resets the state to Created without checks and without raising events.
        /// </summary>
        internal void MarkCreated()
        {
            state = Binding.BindingState.Created;
        }

        public SceneManager Context
        {
            get
            {
                return scope.GetWorld();
            }
        }

        public SimulationHost Scope
        {
            get
            {
                return scope;
            }
        }

        public Binding Parent
        {
            get
            {
                return parent;
            }
        }

        public ICombatant Template
        {
            get
            {
                return template;
            }
        }

        public EntityEvents Events
        {
            get
            {
                return events;
            }
        }

        public IUnitPair Model
        {
            get
            {
                return model;
            }
        }

        public IThrustHost ThrustHost
        {
            get
            {
                return thrustHost;
            }
        }

        public IUnitHandle Health
        {
            get
            {
                return health;
            }
        }

        public ItemSequence Orders
        {
            get
            {
                return orders;
            }
        }

        public AgentCollider Collider
        {
            get
            {
                return entity as
                    AgentCollider;
            }
        }

        public Entity Entity
        {
            get
            {
                return entity;
            }
        }

        public TargetSelectorBase AsSensor
        {
            get
            {
                return entity as
                    TargetSelectorBase;
            }
        }

        /// <summary>
        /// Read-only in practice: the cargo comes from the constructor and any assignment throws.
        /// </summary>
        public Cargo Cargo
        {
            get
            {
                return cargo;
            }
            set
            {
                throw new System.ApplicationException();
            }
        }

        public Cargo OnExit
        {
            get
            {
                return onExit;
            }
        }

        public Role Role
        {
            get
            {
                return role;
            }
            set
            {
                role = value;
            }
        }

        /// <summary>
        /// Builds a label from the template name and SelfHandle. A binding without a template gets
        /// the prefix "Disposed" in place of a name.
        /// </summary>
        public override string ToString()
        {
            if
            (
                Template ==
                    null
            )
            {
                return "Disposed_" + SelfHandle.ToString();
            }
            return Template.Name + "_" + SelfHandle.ToString();
        }
    }
}
