/*
 * Presents a CommandMap as a scene graph. Entries, render-item keys and physical bodies are
 * forwarded to the draw list, with bodies stored through a key built from their spatial id.
 * Visibility reports whether the host view matrix has moved beyond tolerance since the last
 * redraw. Render items added as keys are subscribed to, and their change notifications are queued
 * until Flush applies them to this proxy.
 */
using System.Collections.Generic;
using Geometry;
using Microsoft.Xna.Framework;

namespace App.Beams
{
    public sealed class SceneProxy : ISceneGraph
    {
        private CommandMap drawList;
        private readonly ItemCallback itemCallback;
        private Matrix lastTransformMatrix = Matrix.Identity;
        private bool needReDraw = true;
        private readonly List<RenderItem> changedItems = new List<RenderItem>();
        public SceneProxy(CommandMap drawList)
        {
            this.drawList = drawList;
            this.drawList.Changed += new CanvasCallback(onHostViewChanged);
            // One delegate instance is kept, so Unsubscribe in RemoveKey receives the same
            // callback that Subscribe was given.
            itemCallback = new ItemCallback(onItemChanged);
        }
        private void onHostViewChanged(CommandMap drawList)
        {
            var hostView = drawList.Host.ViewMatrix;
            // The view is compared with the matrix from the last accepted change, not the previous
            // event, so slow drift builds up until it passes the tolerance. Each event also
            // overwrites any flag set by SetVisible.
            needReDraw = !MatrixHelper.AreNearlyEqual(ref hostView, ref lastTransformMatrix, 1e-3f, 1e-2f);
            if (needReDraw)
            {
                lastTransformMatrix = hostView;
            }
        }


        public override bool IsVisible
        {
            get { return needReDraw; }
        }
        public void SetVisible(bool visible)
        {
            needReDraw = visible;
        }
        public override bool Intersects(ref BoundingSphere sphere)
        {
            return drawList.Intersects(ref sphere);
        }

        public override void AddEntry(Leaf entry, float weight)
        {
            drawList.AddEntry(entry, weight);
        }

        public override bool Contains(RenderItem item)
        {
            return drawList.Contains(item);
        }

        public override void RemoveEntry(Leaf entry)
        {
            drawList.RemoveEntry(entry);
        }

        public override void AddKey(RenderItem item)
        {
            drawList.AddKey(item);
            item.Subscribe(itemCallback);
            // The base is notified only once the draw list holds the key and the item's
            // subscription is in place.
            base.OnKeyAdded(item);
        }

        public override void RemoveKey(RenderItem item)
        {
            drawList.RemoveKey(item);
            item.Unsubscribe(itemCallback);
            base.OnKeyRemoved(item);
        }

        public override IEnumerable<ushort> Indices
        {
            get { return drawList.Keys; }
        }

        public override bool Overlaps(IPhysicalBody body)
        {
            // Bodies share the key set with render items. Each call wraps the body in a new
            // BodyKey rather than storing one.
            return drawList.Contains(new BodyKey(body));
        }

        public override void AttachInfo(IPhysicalBody body)
        {
            drawList.AddKey(new BodyKey(body));
        }

        public override void DetachInfo(IPhysicalBody body)
        {
            drawList.RemoveKey(new BodyKey(body));
        }

        /// <summary>A culled body's key in the set: its index in the scene's actor index.</summary>
        private struct BodyKey : IRenderItem
        {
            private readonly IPhysicalBody body;
            public BodyKey(IPhysicalBody body) { this.body = body; }
            public ushort GetIndex() { return body.GetSpatialId(); }
        }

        void onItemChanged(RenderItem item)
        {
            lock (changedItems)
            {
                // Duplicates are kept, so an item that changes twice before Flush is applied
                // twice.
                changedItems.Add(item);
            }
        }

        public void Flush()
        {
            RenderItem[] items;
            lock (changedItems)
            {
                if (changedItems.Count == 0)
                    return;
                // The list is copied and cleared under the lock, then applied outside it. This way
                // onItemChanged calls from other threads are not blocked by Apply, and changes
                // raised during Apply wait for the next Flush.
                items = changedItems.ToArray();
                changedItems.Clear();
            }
            for (int i = 0; i < items.Length; i++)
            {
                items[i].Apply(this);
            }
        }

        /// <summary>
        /// Both stamps are stored and returned unchanged, and nothing else in this class reads
        /// them.
        /// </summary>
        public Tick FrameStamp
        {
            get { return primaryPoints; }
            set { primaryPoints = value; }
        }

        public Tick WorkerStamp
        {
            get { return secondaryPoints; }
            set { secondaryPoints = value; }
        }
    }
}
