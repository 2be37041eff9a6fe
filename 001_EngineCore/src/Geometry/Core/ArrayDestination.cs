namespace Geometry
{
    public class IndexPool2
    {
        public const ushort InvalidIndex = 65535;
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
            ushort queue = freeIndices[freeCount++];
            slotByIndex[queue] = allocatedCount;
            SlotIndices[allocatedCount] = queue;
            allocatedCount++;
            return queue;
        }

        public void Release(ushort queue)
        {
            freeIndices[--freeCount] = queue;
            
            if (--allocatedCount == 0)
            {
                SlotIndices[0] = InvalidIndex;
                slotByIndex[queue] = InvalidIndex;
                return;
            }

            ushort active = slotByIndex[queue];
            slotByIndex[queue] = InvalidIndex;
            ushort x = SlotIndices[allocatedCount];
            slotByIndex[x] = active;
            SlotIndices[active] = x;
            SlotIndices[allocatedCount] = InvalidIndex;
        }
    }

    public class IndexedPool2<A> : IndexPool2
    {
        public A[] items;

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
