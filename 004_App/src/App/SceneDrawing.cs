using System;
using Geometry;
using Microsoft.Xna.Framework;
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

        public void Draw(BoundedNode mesh, ref Matrix world)
        {
            mesh.Update(ref world);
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
    /// A model in the draw list, drawn at the world transform its node applied.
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
            ((SceneDrawer)visitor).Draw(mesh, ref World);
        }
    }

    /// <summary>
    /// The drawn node of an actor's model: it follows the actor's world transform.
    /// </summary>
    public sealed class ActorNode : OwnerNode
    {
        public ActorNode(Actor actor)
            : base(new ModelLeaf(actor.GetMesh()), new BoundingSphere(Vector3.Zero, actor.GetMesh().GetScale()), 0f)
        {
            Transform = actor.WorldTransform;
            actor.AddSubscriber(a => Transform = a.WorldTransform);
        }
    }
}
