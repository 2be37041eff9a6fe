/*
 * Places a node on a grid set by its effect source. On activation, the owner's bounding sphere
 * becomes an affine state, with the radius as scale and the center snapped to the nearest multiple
 * of the source's transform size divided by the effect size. Refresh recomputes that state and
 * raises a state change only after the snapped offset has moved by at least one grid step on
 * either axis.
 */
using System;
using Geometry;
using Microsoft.Xna.Framework;

namespace App.Beams
{
    public sealed class ClipmapTile : SceneNode
    {
        private const double UnitScale = 1d;
        private IEffectSource parent;
        private double lastOffsetX;
        private double lastOffsetY;

        public ClipmapTile()
        {
        }

        public IEffectSource GetParent()
        {
            return parent;
        }

        /// <summary>
        /// Detaching clears the children, while switching to another source deactivates first. The
        /// node is activated again only under a non-null parent.
        /// </summary>
        public void SetParent(IEffectSource value)
        {
            if (parent == value)
                return;
            if (value == null)
                ClearChildren();
            else
                Deactivate();
            parent = value;
            if (parent != null)
                Activate();
        }

        protected override ITransformSource Parent
        {
            get { return parent; }
        }

        protected override void OnCountChanged()
        {
            // Unregistering first means that a count dropping to zero leaves the owner without
            // this handler.
            owner.Unregister(onOwnerChanged);
            if (subscriberCount > 0)
                owner.Register(onOwnerChanged);
        }

        protected override void OnChildrenChanged()
        {
            if (subscriberCount == 0)
                owner.Unregister(onOwnerChanged);
        }

        protected override void OnActivated()
        {
            if (parent == null)
                return;
            BoundingSphere bounds = owner.GetBounds();
            Vector3 center = bounds.Center;
            float radius = bounds.Radius;
            IEffect effect = parent.Effect;
            // IEEERemainder subtracts the nearest multiple, so this rounds to the nearest grid
            // line: center 7 with step 4 gives remainder -1 and a snapped value of 8.
            center.X = center.X - (float)Math.IEEERemainder(center.X, parent.Transform.Width / effect.Width);
            center.Y = center.Y - (float)Math.IEEERemainder(center.Y, parent.Transform.Height / effect.Height);
            state = new AffineTransform(radius, 0f, 0f, radius, center.X, center.Y);
        }

        protected override void OnOwnerChanged()
        {
            if (HasStateChangedListeners && parent != null)
                parent.Configure(this);
        }

        public void Refresh()
        {
            if (parent == null)
                return;
            OnActivated();
            IEffect effect = parent.Effect;
            double stepX = parent.Transform.Width / effect.Width;
            double stepY = parent.Transform.Height / effect.Height;
            // Offsets are whole multiples of the step, so any real move passes this test: last 8
            // and new 12 with step 4 gives 4 >= 4. The last offsets start at zero, so a first
            // refresh at offset zero raises nothing.
            if (Math.Abs(lastOffsetX - State.M31) >= stepX
                || Math.Abs(lastOffsetY - State.M32) >= stepY)
            {
                RaiseStateChanged(ref state);
                lastOffsetX = State.M31;
                lastOffsetY = State.M32;
            }
        }
    }
}
