/*
 * Hands out ushort indices from a fixed range and keeps the live ones packed at the front of
 * SlotIndices, so callers can loop over the first AllocatedCount entries. slotByIndex maps each
 * index back to its dense slot, which lets Release swap-remove in constant time.
 */
namespace Geometry
{
    public class IndexPool2
    {
        /// <summary>
        /// Equals ushort.MaxValue and marks empty entries in both maps.
        /// </summary>
        public const ushort InvalidIndex = 65535;
        /// <summary>
        /// Despite its name, this counts the taken entries at the front of freeIndices: Acquire
        /// reads upward from it and Release writes back just below it, so the last released index
        /// is handed out first.
        /// </summary>
        protected ushort freeCount;
        protected ushort allocatedCount;
        protected ushort[] freeIndices;
        public ushort[] SlotIndices;
        protected ushort[] slotByIndex;

        public IndexPool2(ushort length)
        {
            freeIndices = new ushort[length];
            SlotIndices = new ushort[length];
            slotByIndex = new ushort[length];
            freeCount = length;

            while (freeCount > 0)
            {
                freeCount--;
                freeIndices[freeCount] = freeCount;
                SlotIndices[freeCount] = InvalidIndex;
                slotByIndex[freeCount] = InvalidIndex;
            }
        }

        public ushort AllocatedCount
        {
            get { return allocatedCount; }
        }

        public ushort Acquire()
        {
            ushort index = freeIndices[freeCount++];
            slotByIndex[index] = allocatedCount;
            SlotIndices[allocatedCount] = index;
            allocatedCount++;
            return index;
        }

        public void Release(ushort index)
        {
            freeIndices[--freeCount] = index;
            
            if (--allocatedCount == 0)
            {
                SlotIndices[0] = InvalidIndex;
                slotByIndex[index] = InvalidIndex;
                return;
            }

            // Moves the last live index into the freed slot: with 0, 1 and 2 live, Release(0)
            // leaves SlotIndices as 2, 1, InvalidIndex and sets slotByIndex[2] to 0.
            ushort denseSlot = slotByIndex[index];
            slotByIndex[index] = InvalidIndex;
            ushort lastIndex = SlotIndices[allocatedCount];
            slotByIndex[lastIndex] = denseSlot;
            SlotIndices[denseSlot] = lastIndex;
            SlotIndices[allocatedCount] = InvalidIndex;
        }
    }

    public class IndexedPool2<A> : IndexPool2
    {
        public A[] items;

        /// <summary>
        /// Protected, so only derived pools create one; items is sized to match the index range.
        /// </summary>
        protected IndexedPool2(ushort length) : base(length)
        {
            items = new A[length];
        }

        public ushort Add(A element)
        {
            ushort index = Acquire();
            items[index] = element;
            return index;
        }

        public A Get(ushort index)
        {
            return items[index];
        }
    }
}
