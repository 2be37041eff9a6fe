using System;

namespace Geometry
{
    /// <summary>
    /// The skeleton instance that an ObservableBounds wraps, and the handlers told before each update.
    /// </summary>
    public sealed partial class ObservableBounds
    {
        SkeletonInstance skeleton;

        /// <summary>
        /// Run with the skeleton at the start of every Update, before its bounds are recomputed.
        /// </summary>
        Action<SkeletonInstance> changed;

        public SkeletonInstance Skeleton { get { return skeleton; } }
    }
}
