/*
 * Small containers and helpers: a float holder, a set with constant-time removal, a
 * reference-counted handle, a point convertible to XNA's Vector2, a phase-based update scheduler,
 * and fixed-capacity index pools. The scheduler keeps one dictionary of scene nodes per phase.
 * RunPhase snapshots one phase, raises every node in it, then runs the deferred callbacks. Flush
 * is a separate step that applies the queued handler attaches and detaches and releases resources
 * of completed nodes. The pools hand out array slots from a stack of free indices, and the
 * subclasses store items in those slots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace Geometry
{
    public abstract class FloatBinding
    {
        /// <summary>
        /// Read-only view of a float; the subclass below decides where the number comes from.
        /// </summary>
        public abstract float Value { get; }

        /// <summary>
        /// Holds a single float that Value and ReadValue both return; WriteValue replaces it, so
        /// later reads see the new number.
        /// </summary>
        public sealed class ConstantFloat : FloatBinding
        {
            private float value;
            public ConstantFloat(float value) { this.value = value; }
            public float ReadValue() { return this.value; }
            public void WriteValue(float value) { this.value = value; }
            public override float Value => this.value;
        }
    }

    // Like the Dictionary but with complexity O(1) for removal, and a public array-like interface for fast access and iteration.
    public sealed class OrderedSet<T>
    {
        /// <summary>
        /// Maps each item to its position in list, so list[dictionary[x]] == x holds for every
        /// member; both collections must change together.
        /// </summary>
        private Dictionary<T, int> dictionary = new Dictionary<T, int>();
        private List<T> list = new List<T>(); // cache ordinal linked to dictionary

        /// <summary>
        /// Positions follow insertion order only until a removal, because removal moves the last
        /// item into the emptied slot.
        /// </summary>
        public T this[int index] => this.list[index];

        public bool Contains(T item)
        {
            return this.dictionary.ContainsKey(item);
        }

        public int Count => this.list.Count;

        public void Add(T item)
        {
            if (this.dictionary.ContainsKey(item)) { throw new ArgumentException("Element already exists."); }
            this.InternalAdd(item);
        }

        public bool TryAdd(T item)
        {
            if (this.dictionary.ContainsKey(item)) { return false; }
            this.InternalAdd(item);
            return true;
        }

        private void InternalAdd(T item)
        {
            // Count is read before the Add below, so it is the slot the item is about to occupy;
            // swapping these two lines would store an index one too high.
            this.dictionary[item] = this.list.Count; // store index in dictionary
            this.list.Add(item);
        }

        public void Remove(T item)
        {
            int index;
            if (!this.dictionary.TryGetValue(item, out index)) { throw new ArgumentException("Element not in set."); }
            this.InternalRemove(item, index);
        }

        public bool TryRemove(T item)
        {
            int index;
            if (!this.dictionary.TryGetValue(item, out index)) { return false; }
            this.InternalRemove(item, index);
            return true;
        }

        /// <summary>
        /// Swap-remove: for [a,b,c], removing a (index 0) gives lastIndex 2 and lastItem c, copies
        /// c to slot 0, drops slot 2, and records c at 0, leaving [c,b].
        /// </summary>
        private void InternalRemove(T item, int index)
        {
            this.dictionary.Remove(item);
            var lastIndex = this.list.Count - 1;
            var lastItem = this.list[lastIndex];
            this.list[index] = lastItem;
            this.list.RemoveAt(lastIndex);
            // When the removed item was the last one, lastItem is that same item, and writing it
            // back would put it back into the dictionary.
            if (index != lastIndex) { this.dictionary[lastItem] = index; }
        }
    }

    /// <summary>
    /// Being a struct, each copy carries its own count. Acquire overwrites the target on every call
    /// and adds one to the count.
    /// </summary>
    public struct RefCountedHandle<T> where T : class
    {
        private Id<T> target;
        private int refCount;

        public Id<T> Target => this.target;
        public int RefCount => this.refCount;
        public bool IsShared => this.refCount > 0;

        public void Acquire(Id<T> target)
        {
            this.target = target;
            this.refCount++;
        }

        public void Release(Id<T> target)
        {
            this.refCount--;
            // The target is cleared only when the count reaches exactly zero; earlier releases
            // keep it.
            if (this.refCount == 0) { this.target = Id<T>.Empty; }
        }

        public void Reset()
        {
            this.target = Id<T>.Empty;
            this.refCount = 0;
        }
    }

    public struct FloatPoint
    {
        public float X;
        public float Y;

        /// <summary>
        /// Both conversions are implicit and copy X and Y unchanged, so the two types can be used
        /// in each other's place.
        /// </summary>
        public static implicit operator Microsoft.Xna.Framework.Vector2(FloatPoint point)
        { return new Microsoft.Xna.Framework.Vector2(point.X, point.Y); }

        public static implicit operator FloatPoint(Microsoft.Xna.Framework.Vector2 vector)
        {
            var point = new FloatPoint();
            point.X = vector.X;
            point.Y = vector.Y;
            return point;
        }
    }

    public sealed class UpdateScheduler
    {
        /// <summary>
        /// Seven dictionaries, one per UpdatePhase member, indexed by casting the enum to int
        /// (Input is 0 and Debug is 6).
        /// </summary>
        private Dictionary<Id<SceneNode>, SceneNode>[] phaseDictionaries = new Dictionary<Id<SceneNode>, SceneNode>[7];
        private readonly List<VoidCallback> deferredActions = new List<VoidCallback>();
        private readonly List<PendingEntry> entriesToAttach = new List<PendingEntry>();
        private readonly List<PendingEntry> entriesToDetach = new List<PendingEntry>();
        private readonly List<SceneNode> nodesToComplete = new List<SceneNode>();
        private readonly object pendingLock = new object();

        public UpdateScheduler()
        {
            for (int i = 0; i < 7; ++i) { this.phaseDictionaries[i] = new Dictionary<Id<SceneNode>, SceneNode>(); }
        }

        internal void AddListener(UpdatePhase phase, SceneNode node)
        {
            Dictionary<Id<SceneNode>, SceneNode> dictionary = this.phaseDictionaries[(int)phase];
            // Dictionary.Add throws if the node's SelfHandle is already registered for this phase.
            lock (dictionary) { dictionary.Add(node.SelfHandle, node); }
        }

        internal void RemoveListener(UpdatePhase phase, SceneNode node)
        {
            Dictionary<Id<SceneNode>, SceneNode> dictionary = this.phaseDictionaries[(int)phase];
            lock (dictionary) { dictionary.Remove(node.SelfHandle); }
        }

        public void RunPhase(UpdatePhase phase)
        {
            Dictionary<Id<SceneNode>, SceneNode> dictionary = this.phaseDictionaries[(int)phase];
            List<KeyValuePair<Id<SceneNode>, SceneNode>> pairs;
            // Copying under the lock lets handlers add or remove listeners while the copy is being
            // iterated, and no lock is held while nodes are raised.
            lock (dictionary) { pairs = new List<KeyValuePair<Id<SceneNode>, SceneNode>>(dictionary); }
            foreach (KeyValuePair<Id<SceneNode>, SceneNode> pair in pairs)
            {
                pair.Value.Raise(phase);
            }
            // Deferred actions run only after every node of the phase was raised. The loop rereads
            // Count on each pass, so actions deferred during this loop also run before the list is
            // cleared.
            if (this.deferredActions.Count > 0)
            {
                for (int i = 0; i < this.deferredActions.Count; ++i)
                {
                    this.deferredActions[i].Invoke();
                }
                this.deferredActions.Clear();
            }
        }

        public void Defer(VoidCallback action)
        {
            this.deferredActions.Add(action);
        }

        internal void QueueAdd(PendingEntry entry)
        {
            lock (pendingLock) { this.entriesToAttach.Add(entry); }
        }
        internal void QueueRemove(PendingEntry entry)
        {
            lock (pendingLock) { this.entriesToDetach.Add(entry); }
        }
        internal void QueueCompletion(SceneNode node)
        {
            lock (pendingLock) { this.nodesToComplete.Add(node); }
        }

        /// <summary>
        /// The order is attaches, then detaches, then releases, all under pendingLock. An entry
        /// queued for both attach and detach before one flush therefore ends detached, and queuing
        /// from another thread waits until the flush finishes.
        /// </summary>
        internal void Flush()
        {
            lock (pendingLock)
            {
                for (int i = 0; i < this.entriesToAttach.Count; ++i)
                {
                    var entry = this.entriesToAttach[i];
                    entry.Target.AttachHandler(entry);
                }
                for (int i = 0; i < this.entriesToDetach.Count; ++i)
                {
                    var entry = this.entriesToDetach[i];
                    entry.Target.DetachHandler(entry);
                }
                for (int i = 0; i < this.nodesToComplete.Count; ++i)
                {
                    var node = this.nodesToComplete[i];
                    node.ReleaseResources();
                }
                this.entriesToAttach.Clear();
                this.entriesToDetach.Clear();
                this.nodesToComplete.Clear();
            }
        }

        /// <summary>
        /// Carries a node, a phase and a handler from the queue methods until Flush hands the entry
        /// back to the node.
        /// </summary>
        internal sealed class PendingEntry
        {
            public readonly SceneNode Target;
            public readonly UpdatePhase Phase;
            public readonly SceneNode.NodeHandler Handler;

            public PendingEntry(SceneNode target, UpdatePhase phase, SceneNode.NodeHandler handler)
            {
                this.Target = target;
                this.Phase = phase;
                this.Handler = handler;
            }
        }

        public enum UpdatePhase
        {
            Input,
            Physics,
            Logic,
            Animation,
            Render,
            Ui,
            Debug
        }
    }

    /// <summary>
    /// FreeStack holds every index. Slots from AcquiredCount onward are free, and those below it
    /// are handed out.
    /// </summary>
    public class IndexPool
    {
        public const uint NoIndex = uint.MaxValue;
        protected uint AcquiredCount;
        protected uint[] FreeStack;

        public IndexPool(uint length)
        {
            this.FreeStack = new uint[length];
            this.AcquiredCount = length;
            // Counting down fills FreeStack[i] = i and leaves AcquiredCount at 0. For length 3
            // this gives [0,1,2] with none acquired.
            while (this.AcquiredCount > 0) { --this.AcquiredCount; this.FreeStack[this.AcquiredCount] = this.AcquiredCount; }
        }

        public uint Acquire()
        {
            // Trace: for a new pool of 3, two calls return 0 and 1. When all indices are taken,
            // the array access throws IndexOutOfRangeException.
            return this.FreeStack[this.AcquiredCount++];
        }

        public void Release(uint index)
        {
            // Released indices are reused first: after acquiring 0 and 1, Release(0) writes 0 to
            // FreeStack[1], and the next Acquire returns 0.
            this.FreeStack[--this.AcquiredCount] = index;
        }

        /// <summary>
        /// Capacity minus handed-out indices; length 3 with two acquired gives 1.
        /// </summary>
        public uint Available => (uint)this.FreeStack.Length - this.AcquiredCount;
    }

    public class IndexedPool<TItem> : IndexPool
    {
        /// <summary>
        /// Slots are addressed by pool index. Release does not clear a slot, so Get on a released
        /// index still returns the old item until the slot is reused.
        /// </summary>
        public TItem[] Items;

        protected IndexedPool(uint length) : base(length)
        {
            this.Items = new TItem[length];
        }

        public uint Store(TItem item)
        {
            var index = this.Acquire();
            this.Items[index] = item;
            return index;
        }

        public TItem Get(uint index)
        {
            return this.Items[index];
        }
    }

    public sealed class ClassPool<TItem> : IndexedPool<TItem> where TItem : class
    {
        public ClassPool(uint length) : base(length) { }
    }

    public sealed class StructPool<TItem> : IndexedPool<TItem> where TItem : struct
    {
        public StructPool(uint length) : base(length) { }

        /// <summary>
        /// Passing by ref avoids copying the struct on the call, but the assignment below still
        /// copies it into the array.
        /// </summary>
        public uint Store(ref TItem item)
        {
            var index = this.Acquire();
            this.Items[index] = item;
            return index;
        }
    }

    public sealed class TrackedPool<TItem> : IndexedPool<TItem> where TItem : IEntityId
    {
        public TrackedPool(uint length) : base(length) { }

        /// <summary>
        /// Besides storing the item, it tells the item its slot through SetId so the item can later
        /// find itself in Items.
        /// </summary>
        public uint StoreTracked(TItem item)
        {
            var index = this.Acquire();
            this.Items[index] = item;
            item.SetId(index);
            return index;
        }
    }

    /// <summary>
    /// Wraps a dictionary enumerator and exposes only the keys. After Dispose the base enumerator
    /// is null, so further MoveNext or Current calls throw NullReferenceException.
    /// </summary>
    internal sealed class KeyEnumerator<TKey, TValue> : IEnumerator<TKey>, IEnumerator, IDisposable
    {
        private IEnumerator<KeyValuePair<TKey, TValue>> baseEnum;

        internal KeyEnumerator(Dictionary<TKey, TValue> dictionary)
        {
            this.baseEnum = dictionary.GetEnumerator();
        }

        public void Dispose()
        {
            this.baseEnum = null;
            GC.SuppressFinalize(this);
        }

        TKey IEnumerator<TKey>.Current => this.baseEnum.Current.Key;
        object IEnumerator.Current => this.baseEnum.Current.Key;

        public bool MoveNext() => this.baseEnum.MoveNext();

        public void Reset() => this.baseEnum.Reset();
    }

    /// <summary>
    /// Same wrapper as KeyEnumerator but yields the values, with the same behaviour after Dispose.
    /// </summary>
    internal sealed class ValueEnumerator<TKey, TValue> : IEnumerator<TValue>, IEnumerator, IDisposable
    {
        private IEnumerator<KeyValuePair<TKey, TValue>> baseEnum;

        internal ValueEnumerator(Dictionary<TKey, TValue> dictionary)
        {
            this.baseEnum = dictionary.GetEnumerator();
        }

        public void Dispose()
        {
            this.baseEnum = null;
            GC.SuppressFinalize(this);
        }

        public TValue Current => this.baseEnum.Current.Value;
        object IEnumerator.Current => this.baseEnum.Current.Value;

        public bool MoveNext() => this.baseEnum.MoveNext();

        public void Reset() => this.baseEnum.Reset();
    }

    public class MarkerAttribute : Attribute
    {
    }

    /// <summary>
    /// Derives from MarkerAttribute, so a lookup for MarkerAttribute that includes derived types
    /// also finds this one.
    /// </summary>
    public sealed class SpecialMarkerAttribute : MarkerAttribute
    {
    }

    public sealed class FlagAttribute : Attribute
    {
    }

    public sealed class OptionAttribute : Attribute
    {
    }
}

namespace Daldevio.Engine.Resources
{
    /// <summary>
    /// Fields marked ContentSerializer are read and written by the XNA content pipeline when this
    /// resource is loaded or built.
    /// </summary>
    public sealed class ContentResource
    {
        [ContentSerializer]
        public SkeletonResource Skeleton;
        [ContentSerializer]
        public ActionsResource Actions;
    }
}
