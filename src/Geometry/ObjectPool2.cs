using System;

namespace Geometry
{
    /// <summary>
    /// Specialized pool for storing and recycling object resources.
    /// 
    /// <para type="note">
    /// A pool is a collection that enables efficient allocation and reuse of resources. ObjectPool2 is one such collection.
    /// </para>
    /// </summary>
    /// <typeparam name="T">The type maintained in the pool.  This type must implement the <see cref="ICategory"/> interface because instances of T are told their index when stored in and released from the pool.</typeparam>
    public sealed class ObjectPool2<T> : IndexedPool2<T> where T: ICategory
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of ObjectPool2
        /// </summary>
        /// <param name="capacity">The number of resources the pool can hold.</param>
        public ObjectPool2(UInt16 capacity)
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
        public new UInt16 Add(T resource)
        {
            // The resource is told its index so Remove(T) can reach its slot without a search.
            UInt16 index = Acquire();
            items[index] = resource;
            resource.SetCategory(index);
            return index;
        }

        #endregion

        #region Destruction

        /// <summary>
        /// Removes the given resource from the collection.
        /// </summary>
        /// <param name="resource">The resource to remove.</param>
        public void Remove(T resource)
        {
            // Relies on the index recorded by Add. Afterwards the resource is marked with
            // InvalidIndex.
            UInt16 index = resource.GetCategory();
            // Clears the slot so the pool no longer references the resource.
            items[index] = default(T);
            Release(index);
            resource.SetCategory(InvalidIndex);
        }

        internal void Remove(UInt16 entry)
        {
            // Must run before the slot is cleared, since here the slot is the only way to reach
            // the resource.
            items[entry].SetCategory(InvalidIndex);
            items[entry] = default(T);
            Release(entry);
        }

        #endregion
    }
}
