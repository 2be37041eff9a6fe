/*
 * A bounds node with no finite extent. Update only stores the transform, and Render passes the
 * stored transform to the parent's ApplyTransform.
 */
using Microsoft.Xna.Framework;

namespace Geometry
{
    public sealed class UnboundedBounds : BoundedNode
    {
        public UnboundedBounds(IPositionable target, ref Matrix transform, bool visible)
            : base(target, ref transform, visible)
        { }

        public override void Update(ref Matrix transform)
        { SetTransform(ref transform); }

        /// <summary>
        /// A visible node reports infinite scale. A hidden one reports 0, so it contributes no
        /// size.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public override float GetScale()
        {
            if (Visible)
                return float.PositiveInfinity;

            return 0;
        }

        public override void Render(GraphicsHost host)
        { Parent.ApplyTransform(host, ref transform); }
    }
}
