namespace Geometry
{
    /// <summary>
    /// Base of the items a pool keeps: an item is told its slot when stored in and released from the pool.
    /// </summary>
    public abstract class PoolItemBase : ICategory
    {
        private ushort category = ushort.MaxValue;

        public ushort GetCategory() => this.category;

        public void SetCategory(ushort value) => this.category = value;
    }
}
