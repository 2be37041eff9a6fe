namespace Geometry
{
    /// <summary>
    /// A plain item that can be kept in a pool.
    /// </summary>
    public sealed class PoolItem : PoolItemBase
    {
        /// <summary>
        /// Initializes a new instance of PoolItem
        /// </summary>
        public PoolItem()
        {
        }
    }
}
