/*
 * Part of a generic id allocator: a 500-entry Lookup table in which ushort.MaxValue marks a free
 * id, a pool of SlotLinks records holding Previous, Next and Owner, a pool of PackedState entries
 * read by id, and subscriber lists for allocation and release events. ushort.MaxValue serves
 * throughout as the empty marker, matching InvalidId.
 */
using System;
using System.Runtime.CompilerServices;

namespace Geometry
{
    public struct SlotLinks
    {
        public ushort Previous;
        public ushort Next;
        public ushort Owner;

        public void Reset()
        {
            // MaxValue in all three fields marks the slot as unlinked and unowned.
            Next = Previous = Owner = ushort.MaxValue;
        }
    }

    public sealed partial class IdAllocator<T>
    {
        private const int MaxEntries = 20000;
        private const int LookupSize = 500;
        private const ushort InvalidId = ushort.MaxValue;
        private ushort count;
        private Action<ushort, ushort> allocatedHandlers;
        private Action<ushort, ushort> releasedHandlers;
        private ushort head = ushort.MaxValue;

        private readonly ValuePool<SlotLinks> links
            = new ValuePool<SlotLinks>(40000);

        private readonly ValuePool<PackedState> states
            = new ValuePool<PackedState>(MaxEntries);

        public readonly ushort[] Lookup = new ushort[LookupSize];

        public IdAllocator()
        {
            // Every id starts free; IsAllocated depends on this sentinel, and an id of 500 or more
            // falls outside Lookup and throws.
            for(int index = 0; index < Lookup.Length; index++)
                Lookup[index] = ushort.MaxValue;

            for(int index = 0; index < links.items.Length; index++)
                links.items[index].Reset();
        }

        public int GetCount() => count;

        public bool IsAllocated(ushort id) => Lookup[id] != ushort.MaxValue;

        /// <summary>
        /// Synchronized locks on this instance, so concurrent subscribe and unsubscribe calls
        /// cannot lose updates to the delegate field.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddAllocated(Action<ushort, ushort> handler)
        {
            allocatedHandlers += handler;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveAllocated(Action<ushort, ushort> handler)
        {
            allocatedHandlers -= handler;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddReleased(Action<ushort, ushort> handler)
        {
            releasedHandlers += handler;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveReleased(Action<ushort, ushort> handler)
        {
            releasedHandlers -= handler;
        }

        public void ReleaseAll()
        {
            // The loop ends only because each Release(head) call changes head, eventually back to
            // ushort.MaxValue.
            while(head != ushort.MaxValue)
                Release(head);
        }

        public PackedState GetEntry(ushort id) => states.items[id];
    }
}
