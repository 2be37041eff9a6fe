/*
 * Keeps a list of bindings that prunes itself: each added item is subscribed to its released event
 * through one shared callback, and releasing an item removes it. When the owning binding is
 * released, the whole list is cleared and the owner is dropped. The backing list and the callback
 * are created lazily on the first add and set back to null whenever Remove or Clear empties the
 * list, so every reader treats a null list as empty. Nothing here locks; ListTargetSource locks on
 * the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Game
{
    public sealed class ObservedTargetList : IEnumerable<Binding>
    {
        /// <summary>
        /// The binding whose release clears the list; it may be null, in which case no owner
        /// listener is registered.
        /// </summary>
        Binding owner;

        private List<Binding> items;

        /// <summary>
        /// One delegate instance serves all items, so RemoveReleasedListener receives the same
        /// object that was added.
        /// </summary>
        private UnitCallback removedCallback;

        public ObservedTargetList(Binding binding)
        {
            owner = binding;
            if (owner != null)
            {
                owner.Events.AddReleasedListener(new UnitCallback(OnOwnerRemoved));
            }
        }

        /// <summary>
        /// Copies the other list's current items and subscribes each one to this list's own
        /// callback.
        /// </summary>
        public ObservedTargetList(Binding binding, ObservedTargetList other)
        {
            owner = binding;
            if (owner != null)
            {
                owner.Events.AddReleasedListener(new UnitCallback(OnOwnerRemoved));
            }
            Add(other);
        }

        public ObservedTargetList(Binding binding, Binding item)
        {
            owner = binding;
            if (owner != null)
            {
                owner.Events.AddReleasedListener(new UnitCallback(OnOwnerRemoved));
            }
            Add(item);
        }

        void OnOwnerRemoved(Binding removed)
        {
            owner = null;
            Clear();
        }

        /// <summary>
        /// Unlike Remove, this takes the item out of the backing list directly and leaves the
        /// listener registration and any emptied list in place.
        /// </summary>
        void OnItemRemoved(Binding removed)
        {
            items.Remove(removed);
        }

        /// <summary>
        /// There is no duplicate check here; TargetTracker tests Contains before it adds.
        /// </summary>
        public void Add(Binding item)
        {
            if (items == null)
            {
                items = new List<Binding>(1);
                removedCallback = new UnitCallback(OnItemRemoved);
            }
            item.Events.AddReleasedListener(removedCallback);
            items.Add(item);
        }

        /// <summary>
        /// When this list is still empty, capacity is sized to the other list's count. Items are
        /// appended in the other list's order without a duplicate check.
        /// </summary>
        public void Add(ObservedTargetList other)
        {
            if (items == null)
            {
                items = new List<Binding>(other.Count());
                removedCallback = new UnitCallback(OnItemRemoved);
            }
            foreach (Binding item in other)
            {
                item.Events.AddReleasedListener(removedCallback);
                items.Add(item);
            }
        }

        /// <summary>
        /// Unsubscribes the item and, once the list is empty, drops both the list and the callback
        /// so the next Add recreates them.
        /// </summary>
        public void Remove(Binding item)
        {
            items.Remove(item);
            item.Events.RemoveReleasedListener(removedCallback);
            if (items.Count == 0)
            {
                removedCallback = null;
                items = null;
            }
        }

        /// <summary>
        /// Returns at once on an empty list; otherwise it unsubscribes every item with the shared
        /// callback before discarding both.
        /// </summary>
        public void Clear()
        {
            if (items == null)
            {
                return;
            }
            for (int index = 0; index < items.Count; index++)
            {
                items[index].Events.RemoveReleasedListener(removedCallback);
            }
            removedCallback = null;
            items = null;
        }

        public bool Contains(Binding item)
        {
            if (items == null)
            {
                return false;
            }
            return items.Contains(item);
        }

        public int Count()
        {
            if (items == null)
            {
                return 0;
            }
            return items.Count;
        }

        /// <summary>
        /// A null list yields an empty enumerator rather than throwing.
        /// </summary>
        public IEnumerator<Binding> GetEnumerator()
        {
            if (items == null)
            {
                return Enumerable.Empty<Binding>().GetEnumerator();
            }
            return items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            if (items == null)
            {
                return Enumerable.Empty<Binding>().GetEnumerator();
            }
            return items.GetEnumerator();
        }

        /// <summary>
        /// Appends to targets without clearing it first.
        /// </summary>
        public void CopyTo(ICollection<Binding> targets)
        {
            if (items != null)
            {
                for (int index = 0; index < items.Count; index++)
                {
                    targets.Add(items[index]);
                }
            }
        }

        /// <summary>
        /// Requires a non-empty list: callers check Count() first, since the backing list is null
        /// when empty.
        /// </summary>
        public Binding First()
        {
            return items[0];
        }

    }
}
