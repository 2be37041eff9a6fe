using System;

namespace Geometry
{
    /// <summary>
    /// Generic pool for value type resources.
    /// 
    /// <para type="note">
    /// A pool is a collection that enables efficient allocation and reuse of resources. ValuePool is one such collection.
    /// </para>
    /// </summary>
    /// <typeparam name="T">The type of resource maintained in the pool.  The resource must be a value type.</typeparam>
    public sealed class ValuePool<T> : IndexedPool2<T> where T: struct
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of ValuePool
        /// </summary>
        /// <param name="capacity">The number of resources the pool can hold.</param>
        public ValuePool(UInt16 capacity)
            : base(capacity)
        {
        }

        #endregion

        #region Construction

        /// <summary>
        /// Stores a resource in the pool.
        /// <para type="remarks">This method is not thread save. Concurrent calls may lead to unexpected behavior.</para>
        /// </summary>
        /// <param name="resource">The resource to add to the pool.</param>
        /// <returns>The stored index of the resource.</returns>
        public UInt16 Add(ref T resource)
        {
            // ref passes the struct without a copy on the call, but the assignment stores its own
            // copy. Later changes to the caller's variable therefore do not reach the slot Acquire
            // handed out.
            UInt16 index = Acquire();
            items[index] = resource;
            return index;
        }

        #endregion
    }
}
