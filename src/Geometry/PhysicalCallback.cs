/*
 * Delegate taking one Entity.
 */
using Microsoft.Xna.Framework;

namespace Geometry
{
    /// <summary>
    /// Same signature as PhysicalHandler but a separate type, so the two cannot be assigned to each
    /// other directly.
    /// </summary>
    public delegate void PhysicalCallback(Entity physical2D);
}
