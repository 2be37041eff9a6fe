using System.Collections.Generic;
using System.Threading;
using Geometry;
using Microsoft.Xna.Framework;

namespace App.Beams
{
    /// <summary>
    /// The render worker: culls its nodes against the camera's frustum on each update, tells the view which
    /// nodes came into it and which left, stamps each update, and signals its waiters.
    /// </summary>
    public class Scheduler
    {
        /// <summary>
        /// Shared by all workers; whichever one updated last sets it.
        /// </summary>
        private static Tick latestStamp;
        private Tick stamp;
        private bool active = true;
        private readonly List<OwnerNode> nodes = new List<OwnerNode>();
        private readonly HashSet<OwnerNode> inView = new HashSet<OwnerNode>();
        private readonly List<AutoResetEvent> signals = new List<AutoResetEvent>();
        private OwnerChangedHandler nodeAdded;
        private OwnerChangedHandler nodeRemoved;

        /// <summary>The stamp of the latest update of any worker.</summary>
        public static Tick GetLatestStamp() { return latestStamp; }

        public Tick GetStamp() { return stamp; }

        public bool GetActive() { return active; }

        public void SetActive(bool value) { active = value; }

        public void Add(OwnerNode node) { lock (nodes) { nodes.Add(node); } }

        /// <summary>
        /// Reports nodeRemoved only when the node was in view; a node never culled in leaves
        /// silently.
        /// </summary>
        public void Remove(OwnerNode node)
        {
            lock (nodes)
            {
                nodes.Remove(node);
                if (inView.Remove(node) && nodeRemoved != null) { nodeRemoved(node); }
            }
        }

        /// <summary>
        /// The signals list takes no lock, unlike nodes.
        /// </summary>
        public void AddSignal(AutoResetEvent signal) { signals.Add(signal); }

        public void RemoveSignal(AutoResetEvent signal) { signals.Remove(signal); }

        public void AddNodeAddedHandler(OwnerChangedHandler handler) { nodeAdded += handler; }

        public void RemoveNodeAddedHandler(OwnerChangedHandler handler) { nodeAdded -= handler; }

        public void AddNodeRemovedHandler(OwnerChangedHandler handler) { nodeRemoved += handler; }

        public void RemoveNodeRemovedHandler(OwnerChangedHandler handler) { nodeRemoved -= handler; }

        /// <summary>
        /// An inactive worker neither culls nor advances its stamp, and wakes no one. Handlers run
        /// while the nodes lock is held. The loop walks a snapshot, so a handler may call Add or
        /// Remove on this thread without breaking it.
        /// </summary>
        public void Update(ISceneGraph graph, ref BoundingFrustum frustum)
        {
            if (!active) { return; }
            OwnerNode[] all;
            lock (nodes)
            {
                all = nodes.ToArray();
                foreach (OwnerNode node in all)
                {
                    BoundingSphere bounds = node.GetBounds();
                    if (frustum.Intersects(bounds))
                    {
                        if (inView.Add(node) && nodeAdded != null) { nodeAdded(node); }
                    }
                    else if (inView.Remove(node) && nodeRemoved != null)
                    {
                        nodeRemoved(node);
                    }
                }
            }
            // Each active update advances the stamp by one tick and publishes it as the latest.
            stamp = stamp + TickInterval.One;
            latestStamp = stamp;
            foreach (AutoResetEvent signal in signals) { signal.Set(); }
        }
    }

    /// <summary>
    /// The scene view's loop: it runs until Shutdown.
    /// </summary>
    public sealed class InputMapper
    {
        /// <summary>
        /// Starts out running; Shutdown is one-way.
        /// </summary>
        private bool running = true;

        public bool IsRunning { get { return running; } }

        public void Shutdown()
        {
            running = false;
        }
    }
}
