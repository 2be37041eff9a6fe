using System;
using System.Collections.Generic;
using Geometry;
using Microsoft.Xna.Framework;

namespace App.Beams
{
    /// <summary>
    /// The scene graph the render worker fills: culling, the draw list's entries, the set of items in it,
    /// and the frame stamps of the items' render data.
    /// </summary>
    public abstract class ISceneGraph
    {
        protected Tick effect;
        protected Tick fallbackEffect;
        private ItemCallback itemRendered;
        private ItemCallback itemProcessed;

        public abstract bool IsVisible { get; }

        public abstract bool Intersects(ref BoundingSphere bs);

        public abstract void AddEntry(Leaf entry, float weight);

        public abstract bool Contains(KeyCombo2 item);

        public abstract void RemoveEntry(Leaf entry);

        public abstract void AddKey(KeyCombo2 item);

        public abstract void RemoveKey(KeyCombo2 item);

        public abstract IEnumerable<ushort> Indices { get; }

        public void AddItemRenderedHandler(ItemCallback handler)
        {
            itemRendered = (ItemCallback)Delegate.Combine(itemRendered, handler);
        }

        public void AddItemProcessedHandler(ItemCallback handler)
        {
            itemProcessed = (ItemCallback)Delegate.Combine(itemProcessed, handler);
        }

        /// <summary>An item came into the graph: the worker has processed it.</summary>
        protected virtual void OnKeyAdded(KeyCombo2 item)
        {
            if (itemProcessed != null) { itemProcessed(item); }
        }

        /// <summary>An item left the graph: its rendering is over.</summary>
        protected virtual void OnKeyRemoved(KeyCombo2 item)
        {
            if (itemRendered != null) { itemRendered(item); }
        }
    }
}
