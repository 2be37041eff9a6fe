using Microsoft.Xna.Framework;

namespace App.Beams
{
    /// <summary>
    /// An entry of the draw list: what one drawn item hands the visitor, at the world transform
    /// that its item last applied to the graph.
    /// </summary>
    public abstract class Leaf
    {
        /// <summary>
        /// Set by OwnerNode.Refresh from the node's transform.
        /// </summary>
        public Matrix World = Matrix.Identity;

        /// <summary>
        /// Hands this entry to the visitor that walks the draw list.
        /// </summary>
        public abstract void Visit(IVisitor visitor);
    }

    /// <summary>
    /// Walks the draw list each frame; Finish ends the walk.
    /// </summary>
    public interface IVisitor
    {
        void Finish();
    }

    public interface IRenderItem
    {
        ushort GetIndex();
    }

    /// <summary>
    /// The surface a camera renders to.
    /// </summary>
    public abstract class RenderSurface
    {
        public abstract Vector2 RenderSize { get; }
    }

    /// <summary>
    /// The draw list's surface: the viewport of its camera.
    /// </summary>
    public sealed class SpatialIndex : RenderSurface
    {
        private readonly PerspectiveCamera camera;

        public SpatialIndex(PerspectiveCamera camera)
        {
            this.camera = camera;
        }

        public override Vector2 RenderSize
        {
            // Read on each access, so a changed viewport shows at once.
            get { return new Vector2(camera.Viewport.Width, camera.Viewport.Height); }
        }
    }
}
