/*
 * Keeps a set of unordered id pairs and reports changes to handlers. Allocate takes a state slot,
 * threads one link into each id's list, pushes the pair onto the front of the allocated list,
 * counts it and then calls the allocated handlers; Release(id) undoes each of those steps and
 * calls the released handlers. Allocate stores the pair without searching for it, so each call
 * adds a new entry even for a pair already held.
 */
using System;
using System.Runtime.CompilerServices;

namespace Geometry
{
    // The other half of IdAllocator: a pair (first, second) is a state entry holding both ids (Slot0, Slot1),
    // its link in each id's list (Slot2, Slot3) and its neighbours in the list of allocated pairs (Slot4, Slot5).
    // Lookup[id] is the first link of the list of pairs that id is part of.
    public sealed partial class IdAllocator<T>
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Subscribe(Action<ushort, ushort> handler)
        {
            allocatedHandlers += handler;
        }

        public bool IsAllocated(ushort first, ushort second)
        {
            // Only first's list is walked: every pair is linked into the lists of both its ids, so
            // any pair holding first is found there, in either order.
            for(ushort link = Lookup[first]; link != InvalidId; link = links.items[link].Next)
            {
                PackedState state = states.items[links.items[link].Owner];
                if((state.Slot0 == first && state.Slot1 == second) || (state.Slot0 == second && state.Slot1 == first))
                    return true;
            }
            return false;
        }

        // Releases the pair (first, second), if it is allocated (SweepAndPrune, when two proxies part).
        public void Release(ushort first, ushort second)
        {
            for(ushort link = Lookup[first]; link != InvalidId; link = links.items[link].Next)
            {
                ushort id = links.items[link].Owner;
                PackedState state = states.items[id];
                if((state.Slot0 == first && state.Slot1 == second) || (state.Slot0 == second && state.Slot1 == first))
                {
                    // Release(id) unlinks from this very list, so the walk stops at once instead
                    // of following a freed link.
                    Release(id);
                    return;
                }
            }
        }

        public ushort Allocate(ushort first, ushort second)
        {
            ushort id = states.Acquire();
            PackedState state = new PackedState();
            state.Slot0 = first;
            state.Slot1 = second;
            state.Slot2 = Link(first, id);
            state.Slot3 = Link(second, id);
            state.Slot4 = InvalidId;
            // Pushes onto the front: with head 7 and a new id 3, pair 3 gets Slot5 = 7, pair 7
            // gets Slot4 = 3, and head becomes 3.
            state.Slot5 = head;
            if(head != InvalidId)
                states.items[head].Slot4 = id;
            head = id;
            states.items[id] = state;
            count++;

            // The delegate is read into a local once and called only after the pair is fully
            // stored.
            Action<ushort, ushort> handlers = allocatedHandlers;
            if(handlers != null)
                handlers(first, second);
            return id;
        }

        public void Release(ushort id)
        {
            // A copy, so both ids can still be passed to the released handlers after the slot is
            // cleared.
            PackedState state = states.items[id];
            Unlink(state.Slot0, state.Slot2);
            Unlink(state.Slot1, state.Slot3);

            // No predecessor means this pair is the head, so the head moves on to its successor.
            if(state.Slot4 != InvalidId)
                states.items[state.Slot4].Slot5 = state.Slot5;
            else
                head = state.Slot5;
            if(state.Slot5 != InvalidId)
                states.items[state.Slot5].Slot4 = state.Slot4;

            states.items[id] = default(PackedState);
            states.Release(id);
            count--;

            Action<ushort, ushort> handlers = releasedHandlers;
            if(handlers != null)
                handlers(state.Slot0, state.Slot1);
        }

        private ushort Link(ushort owner, ushort id)
        {
            ushort link = links.Acquire();
            links.items[link].Previous = InvalidId;
            links.items[link].Next = Lookup[owner];
            links.items[link].Owner = id;
            if(Lookup[owner] != InvalidId)
                links.items[Lookup[owner]].Previous = link;
            Lookup[owner] = link;
            return link;
        }

        private void Unlink(ushort owner, ushort link)
        {
            SlotLinks entry = links.items[link];
            // Removing the first link moves Lookup[owner] to the next one, which is InvalidId once
            // the id's list is empty.
            if(entry.Previous != InvalidId)
                links.items[entry.Previous].Next = entry.Next;
            else
                Lookup[owner] = entry.Next;
            if(entry.Next != InvalidId)
                links.items[entry.Next].Previous = entry.Previous;
            links.items[link].Reset();
            links.Release(link);
        }
    }
}
