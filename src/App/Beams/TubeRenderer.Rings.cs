using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace App.Beams {
  public sealed partial class TubeRenderer {
    // Builds the rings of a tube into the vertex and index data, and marks them for upload to both buffers.
    // Ring i of the tube stands at point i + 1, facing along the segment from point i; its band joins it to ring i + 1.
    void BuildRings(RingIndex block) {
      Vector3[] pts = block.Vertices;
      int[] rings = block.RingIds;
      float radius = tubeRadius * block.Width;
      for (int i = 0; i < rings.Length; i++) {
        int ringId = rings[i];
        // pts needs rings.Length + 1 points. Two equal neighbouring points give a zero vector
        // here, and normalizing it yields NaN.
        Vector3 along = Vector3.Normalize(pts[i + 1] - pts[i]);
        // Switches the reference axis when the segment runs almost along Y, since the cross
        // product would otherwise be near zero.
        Vector3 up = System.Math.Abs(along.Y) > 0.99f ? Vector3.UnitZ : Vector3.UnitY;
        Vector3 side = Vector3.Normalize(Vector3.Cross(along, up));
        // Rebuilds up so that side, up and along are at right angles.
        up = Vector3.Cross(side, along);
        int mark = ringId * cs_ResolutionRingVertexDataCount;
        for (int s = 0; s < cs_ResolutionRingVertexDataCount; s++) {
          m_NYZ[s] = m_YZ[s].X * side + m_YZ[s].Y * up;
          m_NZ[s] = m_NY[s].X * side + m_NY[s].Y * up;
          // The ring's position in the tube becomes the v texture coordinate.
          m_verticesData[mark + s] = new VertexPositionNormalTexture(pts[i + 1] + radius * m_NYZ[s], m_NZ[s],
            new Vector2(block.TextureOffset + m_sinu[s], i));
        }
        // The last ring has no following ring, so its band indices are zeroed and draw only
        // degenerate triangles.
        if (i + 1 < rings.Length)
          CreateNewTubeRing(ringId, rings[i + 1]);
        else
          System.Array.Clear(m_indices, ringId * cs_IndicesPerRing, cs_IndicesPerRing);
        // Marked for both buffers, because Draw alternates between them and each needs its own
        // upload.
        for (int b = 0; b < 2; b++) {
          m_verticesNeedUpdateData[b].Set(ringId, true);
          m_verticesToUpdate[b].Add(ringId);
        }
      }
    }
  }
}
