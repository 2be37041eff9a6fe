namespace Geometry
{
    public delegate void PhysicalHandler(ProxySource physical2D);
}
