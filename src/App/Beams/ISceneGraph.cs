using System;
using System.Collections.Generic;
using Geometry;

namespace App.Beams
{
    /// <summary>
    /// The scene graph the view draws, and the collision shape the scene's actors are culled against:
    /// culling, the draw list's entries, the set of items in it, and the frame stamps of their render data.
    /// An actor's mesh attached by the cull is an entry of the draw list; its body is a key of the set.
    /// </summary>
    public abstract class ISceneGraph : CollisionShape
    {
        private readonly Dictionary<BoundedNode, Leaf> meshes = new Dictionary<BoundedNode, Leaf>();
        private ItemCallback itemRendered;
        private ItemCallback itemProcessed;

        public abstract bool IsVisible { get; }

        /// <summary>
        /// The shape counts as enabled exactly while the graph is visible.
        /// </summary>
        public override bool IsEnabled { get { return IsVisible; } }

        public abstract void AddEntry(Leaf entry, float weight);

        public override void AttachCollidable(BoundedNode mesh, float distanceSquared)
        {
            // One leaf per mesh. DetachCollidable looks the leaf up by mesh, so the wrapper that
            // was added is the one removed.
            meshes[mesh] = new ModelLeaf(mesh);
            AddEntry(meshes[mesh], distanceSquared);
        }

        public abstract bool Contains(RenderItem item);

        public abstract void RemoveEntry(Leaf entry);

        public override void DetachCollidable(BoundedNode mesh)
        {
            // The mesh must be attached; the dictionary indexer throws KeyNotFoundException
            // otherwise.
            RemoveEntry(meshes[mesh]);
            meshes.Remove(mesh);
        }

        public abstract void AddKey(RenderItem item);

        public abstract void RemoveKey(RenderItem item);

        public void AddItemRenderedHandler(ItemCallback handler)
        {
            // Delegate.Combine appends, so handlers run in the order they were added.
            itemRendered = (ItemCallback)Delegate.Combine(itemRendered, handler);
        }

        public void AddItemProcessedHandler(ItemCallback handler)
        {
            itemProcessed = (ItemCallback)Delegate.Combine(itemProcessed, handler);
        }

        /// <summary>An item came into the graph: the worker has processed it.</summary>
        protected virtual void OnKeyAdded(RenderItem item)
        {
            if (itemProcessed != null) { itemProcessed(item); }
        }

        /// <summary>An item left the graph: its rendering is over.</summary>
        protected virtual void OnKeyRemoved(RenderItem item)
        {
            if (itemRendered != null) { itemRendered(item); }
        }
    }
}
