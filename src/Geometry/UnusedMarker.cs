/*
 * Declares an internal sealed class with only an empty public constructor.
 */
namespace Geometry
{
    internal sealed class UnusedMarker
    {
        public UnusedMarker()
        {
        }
    }
}
