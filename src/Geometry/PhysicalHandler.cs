/*
 * Delegate taking one Entity.
 */
namespace Geometry
{
    public delegate void PhysicalHandler(Entity physical2D);
}
