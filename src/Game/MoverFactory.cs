/*
 * Describes a mover factory, and holds a locked queue of pending targets plus a controller that
 * hooks three handlers onto an item sequence. Producers add targets while a consumer drains them
 * in batches with TakePending, which hands over the list and both flags at once.
 */
using System.Collections.Generic;
using Geometry;

namespace Game
{
    public sealed class MoverFactory : IDescribable
    {
        public MoverFactory()
        {
        }

        public AbilityKind Category()
        {
            return AbilityKind.Magic;
        }

        public string Label()
        {
            return GetType().Name;
        }

        public ItemSequence CreateMover(EntityEvents events)
        {
            return new ItemSequence(events);
        }

        /// <summary>
        /// Returns null rather than an empty sequence, so callers must check before enumerating.
        /// </summary>
        public IEnumerable<MoverEntry> Entries
        {
            get { return null; }
        }
    }

    public sealed class CommandQueue
    {
        private bool wasCleared;
        public bool isDirty;
        private List<TargetSource> items = new List<TargetSource>();

        public CommandQueue()
        {
        }

        /// <summary>
        /// Swaps in a fresh list so the caller owns the returned one. For example, Enqueue(a),
        /// Enqueue(b), PushFront(c) yields [c, a, b] with dirty true and cleared false; an
        /// immediate second call yields an empty list with both flags false.
        /// </summary>
        internal void TakePending(out List<TargetSource> pending, out bool cleared, out bool dirty)
        {
            lock (this)
            {
                pending = this.items;
                this.items = new List<TargetSource>();
                cleared = this.wasCleared;
                dirty = this.isDirty;
                this.wasCleared = false;
                this.isDirty = false;
            }
        }

        /// <summary>
        /// Items queued before Clear are dropped. The flag stays set until the next TakePending, so
        /// the consumer still learns of the clear even if new items arrive first.
        /// </summary>
        public void Clear()
        {
            lock (this)
            {
                this.wasCleared = true;
                this.items.Clear();
            }
        }

        public void Enqueue(TargetSource item)
        {
            lock (this)
            {
                this.items.Add(item);
            }
        }

        public void PushFront(TargetSource item)
        {
            lock (this)
            {
                this.items.Insert(0, item);
                this.isDirty = true;
            }
        }
    }

    public sealed class MoverController
    {
        private ItemSequence sequence;
        private OrderHandler frontChanged;
        private OrderHandler itemAdded;
        private OrderHandler itemRemoved;

        public MoverController(OrderHandler frontChanged, OrderHandler itemAdded, OrderHandler itemRemoved)
        {
            this.frontChanged = frontChanged;
            this.itemAdded = itemAdded;
            this.itemRemoved = itemRemoved;
        }

        /// <summary>
        /// itemAdded is registered for the deactivated event and itemRemoved for the triggered
        /// event; Detach removes the same pairs, so both methods must stay in step.
        /// </summary>
        public void Attach(ItemSequence sequence)
        {
            Guard.ThrowIfNotNull(this.sequence);
            this.sequence = sequence;
            this.sequence.AddFrontChanged(this.frontChanged);
            this.sequence.AddItemDeactivated(this.itemAdded);
            this.sequence.AddItemTriggered(this.itemRemoved);
        }

        public void Detach()
        {
            Guard.ThrowIfNull(this.sequence);
            this.sequence.RemoveFrontChanged(this.frontChanged);
            this.sequence.RemoveItemDeactivated(this.itemAdded);
            this.sequence.RemoveItemTriggered(this.itemRemoved);
            this.sequence = null;
        }

        /// <summary>
        /// Switch(null) only detaches.
        /// </summary>
        public void Switch(ItemSequence sequence)
        {
            if (this.sequence != null)
            {
                Detach();
            }
            if (sequence != null)
            {
                Attach(sequence);
            }
        }
    }
}
