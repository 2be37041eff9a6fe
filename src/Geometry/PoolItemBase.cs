namespace Geometry
{
    /// <summary>
    /// Base of the items a pool keeps: an item is told its slot when stored in and released from the pool.
    /// </summary>
    public abstract class PoolItemBase : ICategory
    {
        /// <summary>
        /// ushort.MaxValue marks an item not yet stored in any pool slot.
        /// </summary>
        private ushort poolSlot = ushort.MaxValue;

        public ushort GetCategory() => this.poolSlot;

        public void SetCategory(ushort value) => this.poolSlot = value;
    }
}
