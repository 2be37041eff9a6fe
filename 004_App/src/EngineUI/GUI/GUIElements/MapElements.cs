using System.Collections.Generic;
using Geometry;
using Microsoft.Xna.Framework;

namespace App.Beams
{
    public sealed class SceneProxy : ISceneGraph
    {
        private CommandMap er;
        private readonly ItemCallback itemCallback;
        private Matrix lastTransformMatrix = Matrix.Identity;
        private bool needReDraw = true;
        private readonly List<KeyCombo2> mObjs = new List<KeyCombo2>();
        public SceneProxy(CommandMap er)
        {
            this.er = er;
            this.er.Changed += new CanvasCallback(onPasrentLocationChanged);
            itemCallback = new ItemCallback(onItemChanged);
        }
        private void onPasrentLocationChanged(CommandMap er)
        {
            var parentLoc = er.Host.ViewMatrix;
            needReDraw = !MatrixHelper.AreNearlyEqual(ref parentLoc, ref lastTransformMatrix, 1e-3f, 1e-2f);
            if (needReDraw)
            {
                lastTransformMatrix = parentLoc;
            }
        }


        public override bool IsVisible
        {
            get { return needReDraw; }
        }
        public void SetVisible(bool e)
        {
            needReDraw = e;
        }
        public override bool Intersects(ref BoundingSphere bs)
        {
            return er.Intersects(ref bs);
        }

        public override void AddEntry(Leaf entry, float weight)
        {
            er.AddEntry(entry, weight);
        }

        public override bool Contains(KeyCombo2 item)
        {
            return er.Contains(item);
        }

        public override void RemoveEntry(Leaf entry)
        {
            er.RemoveEntry(entry);
        }

        public override void AddKey(KeyCombo2 item)
        {
            er.AddKey(item);
            item.Subscribe(itemCallback);
            base.OnKeyAdded(item);
        }

        public override void RemoveKey(KeyCombo2 item)
        {
            er.RemoveKey(item);
            item.Unsubscribe(itemCallback);
            base.OnKeyRemoved(item);
        }

        public override IEnumerable<ushort> Indices
        {
            get { return er.Keys; }
        }

        public override bool Overlaps(IPhysicalBody v)
        {
            return er.Contains(new BodyKey(v));
        }

        public override void AttachInfo(IPhysicalBody v)
        {
            er.AddKey(new BodyKey(v));
        }

        public override void DetachInfo(IPhysicalBody v)
        {
            er.RemoveKey(new BodyKey(v));
        }

        /// <summary>A culled body's key in the set: its index in the scene's actor index.</summary>
        private struct BodyKey : IRenderItem
        {
            private readonly IPhysicalBody body;
            public BodyKey(IPhysicalBody body) { this.body = body; }
            public ushort GetIndex() { return body.GetLayer(); }
        }

        void onItemChanged(KeyCombo2 item)
        {
            lock (mObjs)
            {
                mObjs.Add(item);
            }
        }

        public void Flush()
        {
            KeyCombo2[] items;
            lock (mObjs)
            {
                if (mObjs.Count == 0)
                    return;
                items = mObjs.ToArray();
                mObjs.Clear();
            }
            for (int i = 0; i < items.Length; i++)
            {
                items[i].Apply(this);
            }
        }

        public Tick Effect
        {
            get { return primaryPoints; }
            set { primaryPoints = value; }
        }

        public Tick FallbackEffect
        {
            get { return secondaryPoints; }
            set { secondaryPoints = value; }
        }
    }
}
