/*
 * A bounds node wraps a skeleton instance and takes its bounds from the skeleton. Each Update
 * first notifies subscribers with the skeleton, then recomputes the skeleton bounds for the new
 * transform and caches them.
 */
using System;

using Microsoft.Xna.Framework;

namespace Geometry
{
    public sealed partial class ObservableBounds : BoundedNode
    {
        /// <summary>
        /// The bounds are computed once here so they are valid before the first Update.
        /// </summary>
        internal ObservableBounds(SkeletonInstance instance, ref Matrix transform, bool visible)
            : base(instance, ref transform, visible)
        {
            skeleton = instance;
            skeleton.UpdateBounds(ref transform);
            bounds = skeleton.Bounds;
        }

        /// <summary>
        /// The lock on the instance keeps concurrent subscribe and unsubscribe calls from losing a
        /// handler.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void AddChanged(Action<SkeletonInstance> handler) { changed += handler; }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void RemoveChanged(Action<SkeletonInstance> handler) { changed -= handler; }

        public override void Update(ref Matrix transform)
        {
            // The local copy keeps the null check and the call on the same delegate if a handler
            // is removed in between.
            Action<SkeletonInstance> handler = changed;
            // Handlers run before the recompute, so they see the previous bounds.
            if (null != handler)
                handler(skeleton);

            skeleton.UpdateBounds(ref transform);
            bounds = skeleton.Bounds;
        }

        /// <summary>
        /// Scale is the skeleton's current bounding radius.
        /// </summary>
        public override float GetScale()
        { return skeleton.Bounds.Radius; }

        public override void Render(GraphicsHost host)
        { skeleton.Render(host); }
    }
}
