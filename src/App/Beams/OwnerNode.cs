using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;

namespace App.Beams
{
    /// <summary>
    /// An item the scene view draws: its index in the graph's key set, the subscribers told when its
    /// render data changed, and the three steps the view runs on it.
    /// </summary>
    public abstract class RenderItem : IRenderItem
    {
        private static int lastIndex;
        /// <summary>
        /// The first item gets 1. The cast keeps the low 16 bits, so the 65536th item gets 0 again.
        /// </summary>
        private readonly ushort index = (ushort)Interlocked.Increment(ref lastIndex);
        private ItemCallback subscribers;

        public ushort GetIndex()
        {
            return index;
        }

        public void Subscribe(ItemCallback callback)
        {
            subscribers = (ItemCallback)Delegate.Combine(subscribers, callback);
        }

        public void Unsubscribe(ItemCallback callback)
        {
            subscribers = (ItemCallback)Delegate.Remove(subscribers, callback);
        }

        protected void RaiseItemChanged()
        {
            // Read once, so the null check and the call use the same list.
            ItemCallback handler = subscribers;
            if (handler != null) { handler(this); }
        }

        /// <summary>Puts the item into the graph or takes it out, as the graph's culling sees it.</summary>
        public abstract void QueueRenderData(ISceneGraph graph);

        /// <summary>Copies the item's current data into what is drawn.</summary>
        public abstract void Refresh();

        /// <summary>Applies the item's changed data to the graph it is in.</summary>
        public abstract void Apply(SceneProxy graph);
    }

    /// <summary>
    /// A drawn node: a leaf of the draw list at a world transform, with bounds for culling. A change of
    /// its transform (or a new changed handler) is told to its handlers at the end of the frame.
    /// </summary>
    public class OwnerNode : RenderItem
    {
        /// <summary>
        /// Shared by all nodes and guarded by its own lock, since MarkChanged may run on any
        /// thread.
        /// </summary>
        private static readonly List<OwnerNode> changedNodes = new List<OwnerNode>();
        private readonly Leaf leaf;
        private readonly BoundingSphere localBounds;
        private readonly float priority;
        private Matrix transform = Matrix.Identity;
        private OwnerChangedHandler ownerChanged;
        private ItemCallback changed;
        private bool pending;

        public OwnerNode(Leaf leaf, BoundingSphere localBounds, float priority)
        {
            this.leaf = leaf;
            this.localBounds = localBounds;
            this.priority = priority;
            // Marked at creation, so the first EndFrame reports the new node.
            MarkChanged();
        }

        public Leaf Leaf { get { return leaf; } }

        public Matrix Transform
        {
            get { return transform; }
            set
            {
                // An equal transform is not reported.
                if (transform == value) { return; }
                transform = value;
                MarkChanged();
            }
        }

        public BoundingSphere GetBounds()
        {
            return localBounds.Transform(transform);
        }

        public void Register(OwnerChangedHandler handler)
        {
            ownerChanged = (OwnerChangedHandler)Delegate.Combine(ownerChanged, handler);
        }

        public void Unregister(OwnerChangedHandler handler)
        {
            ownerChanged = (OwnerChangedHandler)Delegate.Remove(ownerChanged, handler);
        }

        public void AddChangedHandler(ItemCallback handler)
        {
            changed = (ItemCallback)Delegate.Combine(changed, handler);
            // Marked, so the new handler is called at the next EndFrame.
            MarkChanged();
        }

        public void RemoveChangedHandler(ItemCallback handler)
        {
            changed = (ItemCallback)Delegate.Remove(changed, handler);
        }

        private void MarkChanged()
        {
            lock (changedNodes)
            {
                // A node is queued once per frame however often it changes.
                if (pending) { return; }
                pending = true;
                changedNodes.Add(this);
            }
        }

        /// <summary>Tells the handlers of each node changed during the frame.</summary>
        public static void EndFrame()
        {
            OwnerNode[] nodes;
            // The list is taken and pending cleared under the lock, and handlers run outside it. A
            // handler that changes a node queues it for the next EndFrame, not this one.
            lock (changedNodes)
            {
                nodes = changedNodes.ToArray();
                changedNodes.Clear();
                foreach (OwnerNode n in nodes) { n.pending = false; }
            }
            foreach (OwnerNode n in nodes)
            {
                // Order per node: owner handlers, then changed handlers, then subscribers.
                if (n.ownerChanged != null) { n.ownerChanged(n); }
                if (n.changed != null) { n.changed(n); }
                n.RaiseItemChanged();
            }
        }

        public override void QueueRenderData(ISceneGraph graph)
        {
            BoundingSphere bounds = GetBounds();
            bool inView = graph.Intersects(ref bounds);
            // Acts only when the node crosses the view edge. Refresh runs before adding, so the
            // leaf enters at the current transform.
            if (inView && !graph.Contains(this))
            {
                Refresh();
                graph.AddKey(this);
                graph.AddEntry(leaf, priority);
            }
            else if (!inView && graph.Contains(this))
            {
                // Entry and key are removed in the reverse order of adding.
                graph.RemoveEntry(leaf);
                graph.RemoveKey(this);
            }
        }

        public override void Refresh()
        {
            leaf.World = transform;
        }

        public override void Apply(SceneProxy graph)
        {
            // Only nodes in the graph take the new transform.
            if (graph.Contains(this)) { Refresh(); }
        }
    }
}
