/*
 * Holds a polyline's vertices with width, texture offset and host index, plus one ring id per
 * segment.
 */
#region References
using Microsoft.Xna.Framework;
#endregion

namespace App.Beams {
    public sealed class RingIndex {
        public float Width;
        public float TextureOffset;
        public Vector3[] Vertices;
        public int[] RingIds;
        public ushort HostIndex;

        public RingIndex (Vector3[] vertices, float width, float textureOffset, ushort hostIndex) {
            this.TextureOffset = textureOffset;
            Vertices = vertices;
            this.Width = width;
            // One slot per segment between neighbouring vertices: 5 vertices give 4 ids.
            RingIds = new int[Vertices.Length - 1];
            this.HostIndex = hostIndex;
        }

        public override string ToString () {
            return "HostIndex:" + HostIndex.ToString() + " RingCount:" + RingIds.Length.ToString();
        }
    }
}
