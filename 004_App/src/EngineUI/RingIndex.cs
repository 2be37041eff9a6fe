#region References
using Microsoft.Xna.Framework;
#endregion

namespace App.Beams {
    public sealed class RingIndex {
        public float MinY;
        public float MaxY;
        public Vector3[] Vertices;
        public int[] RingCounts;
        public ushort HostIndex;

        public RingIndex (Vector3[] vertices, float MinY, float MaxY, ushort hostIndex) {
            this.MaxY = MaxY;
            Vertices = vertices;
            this.MinY = MinY;
            RingCounts = new int[Vertices.Length - 1];
            this.HostIndex = hostIndex;
        }

        public override string ToString () {
            return "HostIndex:" + HostIndex.ToString() + " RingCount:" + RingCounts.Length.ToString();
        }
    }
}
