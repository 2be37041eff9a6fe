/*
 * Delegate signatures for a float source, a bounds factory and two argument handlers.
 */
namespace Geometry
{
    public delegate float FloatProvider();
    public delegate BoundedNode BoundsFactory();
    public delegate void ParametersHandler(IndexedEventArgs parameters);
    public delegate void ParametersCallback(InvokeEventArgs Parameters);
}
