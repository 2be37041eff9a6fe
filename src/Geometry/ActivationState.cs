/*
 * Small enums for activation stages, layer bit masks, bounds shapes and priority levels.
 */
using System;
using Microsoft.Xna.Framework;

namespace Geometry
{
    public enum ActivationState
    {
        Inactive,
        Active,
        Finished
    }

    /// <summary>
    /// Other bit patterns between None and All can be combined as layer sets.
    /// </summary>
    [Flags]
    public enum LayerMask : uint
    {
        None = 0u,
        All = 0xFFFFFFFFu
    }

    public enum BoundsKind
    {
        Sphere = 0,
        Box = 1,
        Unbounded = 2
    }

    public enum Priority
    {
        /// <summary>
        /// No member has the value 2.
        /// </summary>
        Lowest = 0,
        Low = 1,
        High = 3,
        Higher = 4,
        Highest = 5
    }
}
