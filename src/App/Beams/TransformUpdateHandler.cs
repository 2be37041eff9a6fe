/*
 * Callback that takes an AffineTransform by ref, so a handler can change the caller's matrix in
 * place.
 */
using Geometry;

namespace App.Beams
{
    public delegate void TransformUpdateHandler(ref AffineTransform matrix);
}
