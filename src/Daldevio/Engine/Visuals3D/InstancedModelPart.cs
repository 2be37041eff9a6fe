using System.Collections.Generic;
using Geometry;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Daldevio.Engine.Visuals3D
{
    /// <summary>
    /// One mesh of an instanced model: triangles of one colour, drawn once for each queued world matrix.
    /// </summary>
    public sealed class InstancedModelPart
    {
        [ContentSerializer]
        private Vector3[] positions;

        [ContentSerializer]
        private Vector3[] normals;

        [ContentSerializer]
        private short[] indices;

        [ContentSerializer]
        private Vector3 diffuseColor;

        private VertexBuffer vertexBuffer;

        private IndexBuffer indexBuffer;

        private BasicEffect effect;

        /// <summary>
        /// Readies the part on the device: its vertex and index buffers and its effect.
        /// </summary>
        public void Initialize(GraphicsDevice device)
        {
            // normals must hold at least positions.Length entries. Texture coordinates are zero
            // because the effect draws no texture.
            var vertices = new VertexPositionNormalTexture[positions.Length];
            for (int i = 0; i < vertices.Length; i++)
                vertices[i] = new VertexPositionNormalTexture(positions[i], normals[i], Vector2.Zero);

            vertexBuffer = new VertexBuffer(device, typeof(VertexPositionNormalTexture), vertices.Length, BufferUsage.WriteOnly);
            vertexBuffer.SetData(vertices);
            // Sixteen-bit index size, matching the short[] data.
            indexBuffer = new IndexBuffer(device, IndexElementSize.SixteenBits, indices.Length, BufferUsage.WriteOnly);
            indexBuffer.SetData(indices);

            effect = new BasicEffect(device);
            effect.EnableDefaultLighting();
            // With specular off, each part is lit by diffuse and ambient light only.
            effect.SpecularColor = Vector3.Zero;
            effect.DiffuseColor = diffuseColor;
        }

        /// <summary>
        /// Draws the part at each world matrix; the host's State.View is the camera's view and projection.
        /// </summary>
        public void DrawInstances(GraphicsHost host, List<Matrix> transforms)
        {
            GraphicsDevice device = host.Device;
            device.DepthStencilState = DepthStencilState.Default;
            device.SetVertexBuffer(vertexBuffer);
            device.Indices = indexBuffer;

            effect.View = host.State.View;
            // View already carries the projection, so an identity Projection keeps it from being
            // applied twice.
            effect.Projection = Matrix.Identity;
            for (int i = 0; i < transforms.Count; i++)
            {
                effect.World = transforms[i];
                // Applied after World changes, so each instance draws with its own world matrix.
                effect.CurrentTechnique.Passes[0].Apply();
                // Three indices per triangle: 36 indices draw 12 triangles.
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, indices.Length / 3);
            }
        }
    }
}
