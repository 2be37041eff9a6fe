/*
 * Defines a scene template that creates or reuses entity bindings, plus small helpers used around
 * it: nearest-candidate queries, attack containers, a float grid, query records, a self-pruning
 * binding set and float range variants. SpatialScene.Acquire takes a waiting binding from the
 * front of Entities when there is one. Otherwise it assembles a new binding from whichever
 * optional parts are set (model, vehicle, damage, motion, cargo space, mover), and all of those
 * parts share one EntityEvents. Join notifies removed handlers, checks that the binding came from
 * this scene, and disposes it. The CollisionQueries methods update a running best candidate
 * through ref parameters, so callers loop over candidates with the same ref variables.
 */
using Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;

namespace Game
{
    public class SpatialException : Exception
    {
    }
    public sealed class SpatialScene : ICombatant
    {
        /// <summary>
        /// Bindings waiting to be handed out again; Acquire consumes them from index 0 and removes
        /// each one it returns.
        /// </summary>
        public List<Binding> Entities;
        private string name;
        private string description;
        private ITarget model;
        private ICaster vehicle;
        private Footprint footprint;
        private CargoSpace cargoSpace;
        private IDamageable damage;
        private FrameSet primaryWeapon;
        private IUnitSource activeEffects;
        private IItemSource attacks;
        private MoverFactory mover;
        private Interaction motion;
        private IRenderable renderer;
        private EntityFactory distanceTest;
        private PathFinder pathFinder;
        /// <summary>
        /// Built once in the constructor around ClearPool, so the same delegate instance is kept
        /// for the scene's lifetime.
        /// </summary>
        private readonly SceneManager.DeferredAction resetHandler;
        private UnitCallback added;
        private UnitCallback removed;
        /// <summary>
        /// Emptied by ClearPool; the list instance itself is never replaced.
        /// </summary>
        private readonly List<Binding> pool;
        public SpatialScene()
        {
            Entities = new List<Binding>();
            pool = new List<Binding>();
            resetHandler = new SceneManager.DeferredAction(ClearPool);
        }
        [TextProperty]
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }
        [TextProperty]
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }
        [RenderProperty]
        public ITarget Model
        {
            get
            {
                return model;
            }
            set
            {
                model = value;
            }
        }
        [RenderProperty]
        public ICaster Vehicle
        {
            get
            {
                return vehicle;
            }
            set
            {
                vehicle = value;
            }
        }
        [RenderProperty]
        public Footprint Footprint
        {
            get
            {
                return footprint;
            }
            set
            {
                footprint = value;
            }
        }
        [RenderProperty]
        public CargoSpace CargoSpace
        {
            get
            {
                return cargoSpace;
            }
            set
            {
                cargoSpace = value;
            }
        }
        [RenderProperty]
        public IDamageable Damage
        {
            get
            {
                return damage;
            }
            set
            {
                damage = value;
            }
        }
        [RenderProperty]
        public FrameSet PrimaryWeapon
        {
            get
            {
                return primaryWeapon;
            }
            set
            {
                primaryWeapon = value;
            }
        }
        [RenderProperty]
        public IUnitSource ActiveEffects
        {
            get
            {
                return activeEffects;
            }
            set
            {
                activeEffects = value;
            }
        }
        [RenderProperty]
        public IItemSource Attacks
        {
            get
            {
                return attacks;
            }
            set
            {
                attacks = value;
            }
        }
        public MoverFactory Mover
        {
            get
            {
                return mover;
            }
        }
        public void SetMover(MoverFactory value)
        {
            mover = value;
        }
        [RenderProperty]
        public Interaction Motion
        {
            get
            {
                return motion;
            }
            set
            {
                motion = value;
            }
        }
        [RenderProperty]
        public IRenderable Renderer
        {
            get
            {
                return renderer;
            }
            set
            {
                renderer = value;
            }
        }
        [RenderProperty]
        public EntityFactory DistanceTest
        {
            get
            {
                return distanceTest;
            }
            set
            {
                distanceTest = value;
            }
        }
        [RenderProperty]
        public PathFinder PathFinder
        {
            get
            {
                return pathFinder;
            }
            set
            {
                pathFinder = value;
            }
        }
        /// <summary>
        /// Synchronized locks on this instance, so concurrent add and remove calls cannot race
        /// while combining delegates and drop a handler.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddAdded(UnitCallback handler)
        {
            added += handler;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveAdded(UnitCallback handler)
        {
            added -= handler;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddRemoved(UnitCallback handler)
        {
            removed += handler;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveRemoved(UnitCallback handler)
        {
            removed -= handler;
        }
        /// <summary>
        /// Returns a waiting binding when Entities is non-empty, otherwise a freshly built one
        /// owned by this scene; host and parent are used only on the build path.
        /// </summary>
        public Binding Acquire(SimulationHost host, Binding parent)
        {
            Binding binding;
            if (Entities.Count > 0)
            {
                binding = Entities[0];
                Entities.RemoveAt(0);
                // A reused binding only gets MarkCreated; the Created, Loaded and added
                // notifications below fire only for newly built bindings.
                binding.MarkCreated();
            }
            else
            {
                EntityEvents events = new EntityEvents();
                // Every part is optional: a null factory gives a null part, and the Binding
                // receives null in that slot.
                IUnitPair pair = ((model == null) ? null : model.Match(events));
                IThrustHost thrustHost = ((vehicle == null) ? null : vehicle.Cast(events));
                IUnitHandle handle = ((damage == null) ? null : damage.Resolve(events));
                Entity entity = ((motion == null) ? null : motion.CreateInteraction(events));
                Cargo cargo = ((cargoSpace == null) ? null : cargoSpace.CreateCargo());
                ItemSequence sequence = ((mover == null) ? null : mover.CreateMover(events));
                // The argument order differs from the order the parts are built in: sequence comes
                // before entity.
                binding = new Binding(host, parent, this, events, pair, thrustHost, handle, sequence, entity, cargo);
                // Notifications go from narrow to wide: the binding's own Created event, then the
                // global Loaded event, then this scene's added handlers.
                binding.Events.RaiseCreated(binding);
                GlobalEvents.RaiseLoaded(binding);
                if (added != null)
                {
                    added(binding);
                }
            }
            return binding;
        }
        /// <summary>
        /// Removed handlers run before the ownership check, so they have already seen the binding
        /// even if the check then fails.
        /// </summary>
        public void Join(Binding binding)
        {
            if (removed != null)
            {
                removed(binding);
            }
            Guard.Require(binding.Template == this);
            // The binding is disposed rather than placed back in Entities.
            binding.Dispose();
        }
        public void ClearPool()
        {
            pool.Clear();
        }
    }
    public static class CollisionQueries
    {
        /// <summary>
        /// Keeps the closest candidate whose collider-origin distance lies in range; returns true
        /// only when nearest and nearestDistance were replaced. Seeding nearestDistance with a
        /// large value lets the first in-range candidate win.
        /// </summary>
        public static bool TryFindNearest(Binding origin, Binding candidate, FloatRange range, ref Binding nearest, ref float nearestDistance)
        {
            Vector2 originPosition = origin.Collider.Origin;
            Vector2 candidatePosition = candidate.Collider.Origin;
            Vector2 offset = candidatePosition - originPosition;
            float distance = offset.Length();
            if (!range.Contains(distance))
            {
                return false;
            }
            // Ties replace: with nearestDistance 10 and a candidate at exactly 10, the candidate
            // becomes nearest.
            if (distance > nearestDistance)
            {
                return false;
            }
            nearest = candidate;
            nearestDistance = distance;
            return true;
        }
        /// <summary>
        /// Like TryFindNearest, but it measures between Entity origins and also requires the
        /// candidate to lie ahead of the origin's facing by more than minAlignment.
        /// </summary>
        public static bool TryFindNearestWithin(Binding origin, Binding candidate, float minAlignment, float maxDistance, ref Binding nearest, ref float nearestDistance)
        {
            Vector2 originPosition = origin.Entity.Origin;
            Vector2 candidatePosition = candidate.Entity.Origin;
            Vector2 direction = candidatePosition - originPosition;
            float distance = direction.Length();
            if (distance > maxDistance)
            {
                return false;
            }
            // A farther candidate can still win when the current nearest has a non-null Role.
            // Because Role is read only when distance exceeds nearestDistance, nearest must be
            // non-null in that case.
            if (distance > nearestDistance && nearest.Role == null)
            {
                return false;
            }
            // When the two origins coincide, distance is 0, the division gives NaN components, the
            // alignment is NaN, and the comparison below rejects the candidate.
            direction /= distance;
            AffineTransform facing = origin.Entity.Transform;
            // The first row of the transform is taken as the facing direction.
            Vector2 forward = new Vector2(facing.M11, facing.M12);
            float alignment = Vector2Helpers.Dot(forward, direction);
            // The check is strict. With a unit forward vector and minAlignment 0.5, candidates
            // within about 60 degrees of facing pass and one at exactly 60 degrees fails.
            if (alignment > minAlignment)
            {
                nearest = candidate;
                nearestDistance = distance;
                return true;
            }
            return false;
        }
    }
    public sealed class Layer : IDescribable, IItemSource
    {
        public readonly List<IAttack> Attacks;
        private readonly string name;
        public Layer(string label)
        {
            Attacks = new List<IAttack>();
            name = label;
        }
        /// <summary>
        /// Every Layer reports the same category, whatever its label or attacks.
        /// </summary>
        public AbilityKind Category()
        {
            return AbilityKind.Arcane;
        }
        public string Label()
        {
            return name;
        }
        /// <summary>
        /// Returns the live Attacks list, so later additions are visible through it, and changing
        /// the list while it is being enumerated throws.
        /// </summary>
        public IEnumerable<IAttack> Items()
        {
            return Attacks;
        }
    }
    /// <summary>
    /// Pairs an object pool of bindings with a list of attack resolvers; both accessors are
    /// private, so outside code reaches only Children.
    /// </summary>
    public sealed class EntityCollection
    {
        public readonly List<IAttackResolver> Children;
        private IObjectPool<Binding> pool;
        public EntityCollection(IObjectPool<Binding> source)
        {
            Children = new List<IAttackResolver>();
            pool = source;
        }
        private IObjectPool<Binding> Primary()
        {
            return pool;
        }
        private IEnumerable<IAttackResolver> Entries()
        {
            return Children;
        }
    }
    /// <summary>
    /// Holds width times height floats in one flat array, sized once in the constructor.
    /// </summary>
    public sealed class FloatGrid
    {
        private uint width;
        private uint height;
        private uint count;
        private float[] values;
        public FloatGrid(uint width, uint height)
        {
            this.width = width;
            this.height = height;
            // Uint multiplication wraps in the default unchecked context; for example 65536 by
            // 65536 gives 0 and an empty array.
            count = width * height;
            values = new float[count];
        }
        public void Clear()
        {
            for (uint i = 0; i < count; i++)
            {
                // The uint counter is cast to int to index the array.
                values[(int)i] = 0f;
            }
        }
    }
    public sealed class GridMap
    {
        private FloatGrid grid;
        public GridMap(uint width, uint height, Action<Binding> callback)
        {
            grid = new FloatGrid(width, height);
        }
        /// <summary>
        /// Zeroes every cell of the underlying grid.
        /// </summary>
        public void Clear()
        {
            grid.Clear();
        }
        public void Fill(IEnumerable<Binding> bindings)
        {
        }
    }
    internal sealed class Bootstrap
    {
    }
    /// <summary>
    /// An immutable bundle of a combatant, a tick filter, rules and handlers; the enumerables are
    /// stored exactly as passed in.
    /// </summary>
    public sealed class QueryContext
    {
        public readonly ICombatant Owner;
        public readonly TickInterval Filter;
        public readonly IEnumerable<AssetRecord> Rules;
        public readonly IEnumerable<ObservedTargetList> Handlers;
        public QueryContext(ICombatant owner, TickInterval filter, IEnumerable<AssetRecord> rules, IEnumerable<ObservedTargetList> handlers)
        {
            Owner = owner;
            Filter = filter;
            Rules = rules;
            Handlers = handlers;
        }
    }
    /// <summary>
    /// Ties one tick rule to the shared QueryContext it belongs to.
    /// </summary>
    internal sealed class QueryBinding
    {
        public readonly Tick Rule;
        public readonly QueryContext Context;
        public QueryBinding(QueryContext context, Tick rule)
        {
            Context = context;
            Rule = rule;
        }
    }
    /// <summary>
    /// A binding set that drops members when they are released or disposed anywhere; call Dispose
    /// to detach it from GlobalEvents.
    /// </summary>
    public sealed class SubscriptionList : ItemSet<Binding>, IDisposable
    {
        private UnitCallback callback;
        public SubscriptionList()
        {
            Initialize();
        }
        public SubscriptionList(IEnumerable<Binding> bindings)
            : base(bindings)
        {
            Initialize();
        }
        private void Initialize()
        {
            // The same delegate instance is stored so that Dispose unregisters exactly what was
            // registered.
            callback = new UnitCallback(HandleRelease);
            GlobalEvents.AddReleasing(callback);
            GlobalEvents.AddDisposed(callback);
        }
        public void Dispose()
        {
            GlobalEvents.RemoveDisposed(callback);
            GlobalEvents.RemoveReleasing(callback);
        }
        /// <summary>
        /// Handles both Releasing and Disposed; bindings that are not in the set are ignored.
        /// </summary>
        private void HandleRelease(Binding binding)
        {
            if (base.Contains(binding))
            {
                base.Remove(binding);
            }
        }
    }
    public sealed class ZeroBasedRange : FloatRange
    {
        /// <summary>
        /// Min is stored as given here; it is set to zero only by the other constructors.
        /// </summary>
        public ZeroBasedRange(float min, float max)
        {
            Min = min;
            Max = max;
        }
        public ZeroBasedRange(float max)
        {
            Min = 0f;
            Max = max;
        }
        /// <summary>
        /// The default range spans zero to positive infinity.
        /// </summary>
        public ZeroBasedRange()
        {
            Min = 0f;
            Max = float.PositiveInfinity;
        }
    }
    public sealed class BoundedRange : FloatRange
    {
        public BoundedRange(float min, float max)
        {
            Min = min;
            Max = max;
        }
        public BoundedRange(float max)
        {
            Min = 0f;
            Max = max;
        }
        public BoundedRange()
        {
            Min = 0f;
            Max = float.PositiveInfinity;
        }
    }
    /// <summary>
    /// Carries an inclusive or exclusive flag alongside Min and Max.
    /// </summary>
    public sealed class ModedRange : FloatRange
    {
        public enum RangeMode
        {
            Inclusive,
            Exclusive
        }
        public RangeMode Mode;
        public ModedRange(float min, float max, RangeMode mode)
        {
            Min = min;
            Max = max;
            Mode = mode;
        }
        /// <summary>
        /// Mode keeps its default enum value, Inclusive, because it is the first member.
        /// </summary>
        public ModedRange()
        {
            Min = float.NegativeInfinity;
            Max = float.PositiveInfinity;
        }
    }
    public sealed class UnboundedRange : FloatRange
    {
        public UnboundedRange(float min, float max)
        {
            Min = min;
            Max = max;
        }
        /// <summary>
        /// The default range spans the whole float line, from negative to positive infinity.
        /// </summary>
        public UnboundedRange()
        {
            Min = float.NegativeInfinity;
            Max = float.PositiveInfinity;
        }
    }
    public sealed class FloatPair : IEquatable<FloatPair>
    {
        public float X;
        public float Y;
        /// <summary>
        /// Compares both components with plain float inequality, so 0 and -0 count as equal, a pair
        /// holding NaN never equals itself, and a null argument throws.
        /// </summary>
        public bool Equals(FloatPair other)
        {
            if (X != other.X)
            {
                return false;
            }
            if (Y != other.Y)
            {
                return false;
            }
            return true;
        }
    }
}
