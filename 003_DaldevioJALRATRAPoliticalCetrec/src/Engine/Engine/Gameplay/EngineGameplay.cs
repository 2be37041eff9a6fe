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
        public List<Binding> Entities;
        private string name;
        private string description;
        private ITarget owner;
        private ICaster narrowPhase;
        private Footprint squad;
        private CargoSpace condition;
        private IDamageable damage;
        private FrameSet primaryWeapon;
        private IUnitSource activeEffects;
        private IItemSource cooldown;
        private MoverFactory filter;
        private Interaction motion;
        private IRenderable areaTest;
        private EntityFactory distanceTest;
        private PathFinder filterSet;
        private readonly SceneManager.DeferredAction resetHandler;
        private UnitCallback added;
        private UnitCallback removed;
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
        public ITarget Owner
        {
            get
            {
                return owner;
            }
            set
            {
                owner = value;
            }
        }
        [RenderProperty]
        public ICaster NarrowPhase
        {
            get
            {
                return narrowPhase;
            }
            set
            {
                narrowPhase = value;
            }
        }
        [RenderProperty]
        public Footprint Squad
        {
            get
            {
                return squad;
            }
            set
            {
                squad = value;
            }
        }
        [RenderProperty]
        public CargoSpace Condition
        {
            get
            {
                return condition;
            }
            set
            {
                condition = value;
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
        public IItemSource Cooldown
        {
            get
            {
                return cooldown;
            }
            set
            {
                cooldown = value;
            }
        }
        public MoverFactory CurrentClock
        {
            get
            {
                return filter;
            }
        }
        public void SetFilter(MoverFactory value)
        {
            filter = value;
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
        public IRenderable AreaTest
        {
            get
            {
                return areaTest;
            }
            set
            {
                areaTest = value;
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
        public PathFinder FilterSet
        {
            get
            {
                return filterSet;
            }
            set
            {
                filterSet = value;
            }
        }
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
        public Binding Acquire(SimulationHost host, Binding parent)
        {
            Binding binding;
            if (Entities.Count > 0)
            {
                binding = Entities[0];
                Entities.RemoveAt(0);
                binding.MarkCreated();
            }
            else
            {
                EntityEvents events = new EntityEvents();
                IUnitPair pair = ((owner == null) ? null : owner.Match(events));
                IThrustHost thrustHost = ((narrowPhase == null) ? null : narrowPhase.Cast(events));
                IUnitHandle handle = ((damage == null) ? null : damage.Resolve(events));
                Entity entity = ((motion == null) ? null : motion.CreateInteraction(events));
                Cargo cargo = ((condition == null) ? null : condition.CreateCargo());
                ItemSequence sequence = ((filter == null) ? null : filter.CreateMover(events));
                binding = new Binding(host, parent, this, events, pair, thrustHost, handle, sequence, entity, cargo);
                binding.Registry.RaiseCreated(binding);
                GlobalEvents.RaiseLoaded(binding);
                if (added != null)
                {
                    added(binding);
                }
            }
            return binding;
        }
        public void Join(Binding binding)
        {
            if (removed != null)
            {
                removed(binding);
            }
            Guard.Require(binding.Listener == this);
            binding.Dispose();
        }
        public void ClearPool()
        {
            pool.Clear();
        }
    }
    public static class CollisionQueries
    {
        public static bool TryFindNearest(Binding origin, Binding candidate, FloatRange range, ref Binding nearest, ref float nearestDistance)
        {
            Vector2 vector = ((Entity)origin.AsAttachable).Origin;
            Vector2 value = ((Entity)candidate.AsAttachable).Origin;
            Vector2 vector2 = value - vector;
            float num = vector2.Length();
            if (!range.Contains(num))
            {
                return false;
            }
            if (num > nearestDistance)
            {
                return false;
            }
            nearest = candidate;
            nearestDistance = num;
            return true;
        }
        public static bool TryFindNearestWithin(Binding origin, Binding candidate, float minAlignment, float maxDistance, ref Binding nearest, ref float nearestDistance)
        {
            Vector2 vector = origin.Entity.Origin;
            Vector2 value = candidate.Entity.Origin;
            Vector2 value2 = value - vector;
            float num = value2.Length();
            if (num > maxDistance)
            {
                return false;
            }
            if (num > nearestDistance && nearest.Sequence == null)
            {
                return false;
            }
            value2 /= num;
            AffineTransform facing = origin.Entity.Transform;
            Vector2 value3 = new Vector2(facing.M11, facing.M12);
            float num2 = Vector2Helpers.Dot(value3, value2);
            if (num2 > minAlignment)
            {
                nearest = candidate;
                nearestDistance = num;
                return true;
            }
            return false;
        }
    }
    public sealed class Layer : IDescribable, IItemSource
    {
        public readonly List<IAttack> Items2;
        private readonly string name;
        public Layer(string label)
        {
            Items2 = new List<IAttack>();
            name = label;
        }
        public AbilityKind Category()
        {
            return AbilityKind.Arcane;
        }
        public string Label()
        {
            return name;
        }
        public IEnumerable<IAttack> Items()
        {
            return Items2;
        }
    }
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
            count = width * height;
            values = new float[(long)count];
        }
        public void Clear()
        {
            for (uint num = 0; num < count; num++)
            {
                values[(int)num] = 0f;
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
            callback = new UnitCallback(HandleRelease);
            GlobalEvents.AddResized(callback);
            GlobalEvents.AddDisposed(callback);
        }
        public void Dispose()
        {
            GlobalEvents.RemoveDisposed(callback);
            GlobalEvents.RemoveResized(callback);
        }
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
