/*
 * Adds a visitor-taking Load to the scene view, which runs the base frame step and then hands the
 * visitor to the services. MeshVertex describes a 32-byte vertex layout.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace App.Beams
{
    public sealed class SceneViewHost : SceneView3D, IDisposable
    {
        public SceneViewHost(OrbitCamera camera, IEffect size)
            : base(camera, size) { }

        public void Reset()
        {
        }
        public new void Dispose()
        {
            base.Dispose();
        }
        /// <summary>
        /// Base Load returns early when no worker is set, but Accept still runs in that case.
        /// </summary>
        public void Load(IVisitor visitor)
        {
            Load();
            Services.Accept(visitor);
        }
    }
    internal struct MeshVertex
    {
        /// <summary>
        /// Eight floats make 32 bytes: Position 12, Normal 12, packed Color 4 and TextureCoordinate
        /// 4, which matches the element offsets 0, 12, 24 and 28.
        /// </summary>
        public const int Size = sizeof(float) * 8;

        public Vector3 Position;
        public Vector3 Normal;
        public Color Color;
        public float TextureCoordinate;

        public static readonly VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement( 0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement( 12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
            new VertexElement( 24, VertexElementFormat.Color, VertexElementUsage.Color, 0),
            new VertexElement( 28, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 0)
        };
    }

}
