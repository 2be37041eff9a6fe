/*
 * Lets an object apply a world matrix, passed by reference, against a graphics host.
 */
namespace Geometry
{
    public interface IPositionable
    {
        void ApplyTransform(GraphicsHost host, ref Microsoft.Xna.Framework.Matrix transform);
    }
}
