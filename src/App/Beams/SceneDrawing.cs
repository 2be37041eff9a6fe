using System;
using Geometry;
using Microsoft.Xna.Framework.Graphics;

namespace App.Beams
{
    /// <summary>
    /// The size of the window's back buffer, for the scene view.
    /// </summary>
    public sealed class WindowSize : IEffect
    {
        private readonly GraphicsDevice device;

        public WindowSize(GraphicsDevice device)
        {
            this.device = device;
        }

        public float Width { get { return device.Viewport.Width; } }

        public float Height { get { return device.Viewport.Height; } }
    }

    /// <summary>
    /// Draws the scene view's draw list through a GraphicsHost, with the camera's view and projection.
    /// </summary>
    public sealed class SceneDrawer : IVisitor
    {
        public readonly GraphicsHost Host;
        private readonly OrbitCamera camera;
        private int drawn;

        public SceneDrawer(GraphicsHost host, OrbitCamera camera)
        {
            Host = host;
            this.camera = camera;
        }

        public void Draw(BoundedNode mesh)
        {
            mesh.Render(Host);
            drawn++;
        }

        public void Finish()
        {
            Host.State.View = camera.View.GetViewProjection();
            if (drawn > 0) { Host.RaiseChanged(); }
            drawn = 0;
        }
    }

    /// <summary>
    /// An actor's mesh in the draw list, drawn where its actor last placed it.
    /// </summary>
    public sealed class ModelLeaf : Leaf
    {
        private readonly BoundedNode mesh;

        public ModelLeaf(BoundedNode mesh)
        {
            this.mesh = mesh;
        }

        public override void Visit(IVisitor visitor)
        {
            ((SceneDrawer)visitor).Draw(mesh);
        }
    }
}
