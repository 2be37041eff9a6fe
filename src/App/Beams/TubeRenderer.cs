/*
 * Draws many textured tubes as one indexed triangle list, each tube being a chain of rings of 13
 * vertices joined to the next ring by 72 indices. AddTube appends a tube's rings to the end of one
 * shared ring table. RemoveTube frees rings by moving the last ring into each gap and patches the
 * CPU-side vertex and index arrays to match. Changed rings are marked dirty in two parallel lists
 * and bit sets, one per GPU buffer pair. Each Draw switches to the other pair, uploads that pair's
 * dirty runs into it and draws from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Geometry;

namespace App.Beams {
  public sealed partial class TubeRenderer {
    public const int MaxRingCount = 32;
    /// <summary>
    /// Segments around each ring; a ring holds one vertex more (13), and angle table entries 0 and
    /// 12 share a direction.
    /// </summary>
    private const int ck_Resolution = 12;
    private const int cs_MaxTubes = 1000;
    /// <summary>
    /// Ring capacity shared by all tubes; a ring id indexes m_tubeUnitData, m_verticesData at id *
    /// 13 and m_indices at id * 72.
    /// </summary>
    private const int cs_MaxTubeUnits = 31999;
    private const int cs_ResolutionRingVertexDataCount = 13;
    private const int cs_TrianglesPerRing = 24;
    private const int cs_RingVertices = cs_MaxTubeUnits * cs_ResolutionRingVertexDataCount;
    /// <summary>
    /// 31,999 × 24 = 767,976 triangles.
    /// </summary>
    private const int cs_MaxTriangles = cs_MaxTubeUnits * cs_TrianglesPerRing;
    private const int cs_IndexDataCount = cs_MaxTubeUnits * cs_IndicesPerRing;
    /// <summary>
    /// 24 triangles × 3 indices.
    /// </summary>
    private const int cs_IndicesPerRing = 72;
    
    BasicEffect m_sceneEffect;
    EffectParameter m_viewParam, m_projectionParam, m_viewportParam, m_currentTimeParam;
    /// <summary>
    /// Two GPU buffer pairs; m_currentIndexBufferId picks the pair last filled and drawn, and the
    /// matching entries of m_verticesNeedUpdateData and m_verticesToUpdate hold that pair's pending
    /// dirty rings.
    /// </summary>
    DynamicIndexBuffer[] m_indexBuffer;
    DynamicVertexBuffer[] m_vertexBuffer;
    /// <summary>
    /// CPU copy of every ring's vertices, from which dirty ranges are copied to the GPU.
    /// </summary>
    VertexPositionNormalTexture[] m_verticesData;
    BitArray[] m_verticesNeedUpdateData;
    Texture2D m_texture;
    int m_RingDivisions;
    VertexDeclaration m_vertexDeclaration;
    PerspectiveCamera m_camera;
    GraphicsDevice m_gDevice;
    int m_currentIndexBufferId = 0;

    /// <summary>
    /// Ring ids queued for upload per buffer pair; duplicates are filtered by the matching bit set.
    /// </summary>
    List<int>[] m_verticesToUpdate;
    Vector3[] m_YZ, m_NYZ, m_NY, m_NZ;
    float[] m_sinu;
    int[] m_indices;
    object m_lock = new object();
    ClassSlotStore<RingIndex> m_tubes = new ClassSlotStore<RingIndex>((ushort)cs_MaxTubeUnits);

    /// <summary>
    /// Bookkeeping for one ring: owning tube id, 1-based position in that tube's RingIds, and its
    /// own ring id, which equals its position in m_tubeUnitData.
    /// </summary>
    private struct RingSlot {
      public ushort TubeIndex;
      public ushort TubeVertexIndex;
      public int RingIndex;
      public override string ToString() {
        return "TubeIndex:" + TubeIndex + " TubeVertexIndex:" 
        + TubeVertexIndex + " RingIndex:" + RingIndex;
      } 
    }

    /// <summary>
    /// One entry per ring in use, packed from id 0 to Count - 1; Draw sizes its call from Count.
    /// </summary>
    List<RingSlot> m_tubeUnitData = new List<RingSlot>();
    public float tubeRadius = 1.0f;

    public TubeRenderer(PerspectiveCamera camera, GraphicsDevice gDevice, Texture2D tex, int ringDivisions, float radius) {
      m_camera = camera;
      m_gDevice = gDevice;
      m_RingDivisions = ringDivisions;
      m_texture = tex;
      tubeRadius = radius;
      // The triangle cap must fit the profile's limit: 767,976 fits 1,048,575 but not 65,535, so
      // this check holds only on a HiDef device.
      Guard.Require(cs_MaxTriangles <= (gDevice.GraphicsProfile == GraphicsProfile.HiDef ? 1048575 : 65535));

      int verticesSize = cs_RingVertices;
      m_verticesData = new VertexPositionNormalTexture[verticesSize];
      InitEffect();

      m_vertexDeclaration = VertexPositionNormalTexture.VertexDeclaration;
      int bufferVerticesSize = verticesSize;
      m_vertexBuffer = new DynamicVertexBuffer[2];
      m_vertexBuffer[0] = new DynamicVertexBuffer(gDevice, m_vertexDeclaration,
        bufferVerticesSize, BufferUsage.WriteOnly);
      m_vertexBuffer[1] = new DynamicVertexBuffer(gDevice, m_vertexDeclaration,
        bufferVerticesSize, BufferUsage.WriteOnly);
      m_verticesNeedUpdateData = new BitArray[2];
      m_verticesNeedUpdateData[0] = new BitArray(verticesSize);
      m_verticesNeedUpdateData[1] = new BitArray(verticesSize);
      m_verticesToUpdate = new List<int>[2];
      m_verticesToUpdate[0] = new List<int>();
      m_verticesToUpdate[1] = new List<int>();

      m_indexBuffer = new DynamicIndexBuffer[2];
      m_indexBuffer[0] = new DynamicIndexBuffer(gDevice, IndexElementSize.ThirtyTwoBits, cs_IndexDataCount, BufferUsage.WriteOnly);
      m_indexBuffer[1] = new DynamicIndexBuffer(gDevice, IndexElementSize.ThirtyTwoBits, cs_IndexDataCount, BufferUsage.WriteOnly);
      m_indices = new int[(6 * ck_Resolution) * cs_MaxTubeUnits];

      m_sinu = new float[ck_Resolution + 1];
      // Texture step per vertex: with 4 ring divisions it is 1/52, so m_sinu runs 0, 1/52 up to
      // 12/52.
      float newCoordUnit = 1f / (m_RingDivisions * (float)cs_ResolutionRingVertexDataCount);
      for (int s = 0; s < ck_Resolution + 1; s++) {
        m_sinu[s] = newCoordUnit * s;
      }

      m_YZ = new Vector3[ck_Resolution + 1];
      m_NYZ = new Vector3[ck_Resolution + 1];
      m_NY = new Vector3[ck_Resolution + 1];
      m_NZ = new Vector3[ck_Resolution + 1];


      // A 30-degree step; entry 12 lands on 2π and so repeats entry 0's direction.
      float phimax = MathHelper.TwoPi / ck_Resolution;
      for (int i = 0; i < ck_Resolution + 1; i++) {
        float phi = i * phimax;
        float s = (float)(Math.Sin(phi));
        float c = (float)(Math.Cos(phi));
        m_YZ[i] = new Vector3(s, c, 0);
        m_NY[i] = new Vector3(s, c, 0);
      }
    }

    /// <summary>
    /// 32 bytes (position, normal, texture coordinate); turns vertex offsets into byte offsets for
    /// SetData.
    /// </summary>
    static int vertexSize = VertexPositionNormalTexture.VertexDeclaration.VertexStride;

    int TubeCount { get { return m_tubes.AllocatedCount; } }

    /// <summary>
    /// Sets up a textured BasicEffect with the default three-light rig, specular zeroed on the
    /// material and each light, and per-pixel lighting.
    /// </summary>
    void InitEffect() {
      m_sceneEffect = new BasicEffect(m_gDevice);
      EffectParameterCollection effectParams = m_sceneEffect.Parameters;
      m_viewParam = effectParams["View"];
      m_projectionParam = effectParams["Projection"];
      m_viewportParam = effectParams["ViewportHeight"];
      m_currentTimeParam = effectParams["CurrentTime"];
      m_sceneEffect.Texture = m_texture;
      m_sceneEffect.TextureEnabled = true;
      m_sceneEffect.VertexColorEnabled = false;
      m_sceneEffect.EnableDefaultLighting();
      m_sceneEffect.SpecularColor = new Vector3(0, 0, 0);
      m_sceneEffect.FogEnabled = false;
      m_sceneEffect.DirectionalLight0.Enabled = true;
      m_sceneEffect.DirectionalLight0.SpecularColor = Vector3.Zero;
      m_sceneEffect.DirectionalLight1.Enabled = true;
      m_sceneEffect.DirectionalLight1.SpecularColor = Vector3.Zero;
      m_sceneEffect.DirectionalLight2.Enabled = true;
      m_sceneEffect.DirectionalLight2.SpecularColor = Vector3.Zero;
      m_sceneEffect.PreferPerPixelLighting = true;
    }

    public void Draw(ref Matrix world) {
      DirectionalLight defaultLight = m_sceneEffect.DirectionalLight0;
      // DirectionalLight is a reference type, so this sets the effect's own first light, even when
      // nothing is drawn.
      defaultLight.Direction = new Vector3(1, 1, -1);
      int tubeUnitsDataCount = m_tubeUnitData.Count;
      if (tubeUnitsDataCount < 2) return;

      m_sceneEffect.Projection = m_camera.GetProjection();
      m_sceneEffect.View = m_camera.GetView();
      m_sceneEffect.World = world;

      SetBasicRasterState(m_gDevice);

      // Switches m_currentIndexBufferId to the other pair and fills it, so the next two lines bind
      // the pair just uploaded.
      FillVertexBufferSubData();

      m_gDevice.SetVertexBuffer(m_vertexBuffer[m_currentIndexBufferId]);
      m_gDevice.Indices = m_indexBuffer[m_currentIndexBufferId];

      foreach (EffectPass p in m_sceneEffect.CurrentTechnique.Passes) {
        p.Apply();
        // The vertex count spans one ring past the last used one and triangles are 24 per ring;
        // with 10 rings that is 143 vertices and 240 triangles.
        m_gDevice.DrawIndexedPrimitives(
          PrimitiveType.TriangleList,
          0, 0,
          cs_ResolutionRingVertexDataCount * (tubeUnitsDataCount + 1),
          0/*start indice*/,
          tubeUnitsDataCount * cs_TrianglesPerRing
        );
      }
    }

    void SetBasicRasterState(GraphicsDevice device) {
      device.BlendState = BlendState.Opaque;
      device.DepthStencilState = DepthStencilState.Default;
    }

    private void FillVertexBufferSubData() {
      int endRingId;
      DynamicIndexBuffer indexBuffer;
      DynamicVertexBuffer vertexBuffer;
      List<int> verticesToUpdate;
      BitArray needsUpdate;
      // Takes the pair not drawn by the previous call, leaving that one untouched.
      if (m_currentIndexBufferId == 1) {
        indexBuffer = m_indexBuffer[0];
        vertexBuffer = m_vertexBuffer[0];
        verticesToUpdate = m_verticesToUpdate[0];
        needsUpdate = m_verticesNeedUpdateData[0];
        m_currentIndexBufferId = 0;
      }
      else {
        indexBuffer = m_indexBuffer[1];
        vertexBuffer = m_vertexBuffer[1];
        verticesToUpdate = m_verticesToUpdate[1];
        needsUpdate = m_verticesNeedUpdateData[1];
        m_currentIndexBufferId = 1;
      }
      int ringCount = m_tubeUnitData.Count;
      for (int i = 0; i < verticesToUpdate.Count; i++) {
        int ringId = verticesToUpdate[i];
        // Skips ids already sent in an earlier run of this loop or listed twice.
        if (!needsUpdate.Get(ringId)) continue;
        needsUpdate.Set(ringId, false);
        // upload following dirty rings together with this one in a single SetData call
        endRingId = ringId + 1;
        // Example: list [5, 6, 7, 2] with those bits set sends rings 5 to 7 as one 39-vertex,
        // 216-index upload, skips 6 and 7, then sends ring 2 alone.
        while (endRingId < ringCount) {
          if (!needsUpdate.Get(endRingId)) break;
          needsUpdate.Set(endRingId, false);
          ++endRingId;
        }
        // Byte offset into the GPU buffer equals the element offset into m_verticesData times the
        // stride, so both copies share one layout; the index upload does the same with 4-byte
        // ints.
        vertexBuffer.SetData(cs_ResolutionRingVertexDataCount * ringId * vertexSize /*vertexOffset*/,
          m_verticesData, cs_ResolutionRingVertexDataCount * ringId /*offsetInVertices*/, cs_ResolutionRingVertexDataCount * (endRingId - ringId) /*vertexCount*/,
          vertexSize, SetDataOptions.NoOverwrite);
        indexBuffer.SetData(cs_IndicesPerRing * ringId * sizeof(int), m_indices, cs_IndicesPerRing * ringId, cs_IndicesPerRing * (endRingId - ringId), SetDataOptions.NoOverwrite);
      }
      // Only this pair's list is cleared; the other pair keeps its own copy of the dirty ids for
      // its next turn.
      verticesToUpdate.Clear();
    }

    /// <summary>
    /// Writes ring ringIndex's 72 indices so its 13 vertices stitch to ring nextRingIndex's; it
    /// neither touches vertices nor marks anything dirty, so callers must mark the ring.
    /// </summary>
    void CreateNewTubeRing(int ringIndex, int nextRingIndex) {
      int startVertexDataMark = ringIndex * cs_ResolutionRingVertexDataCount;
      int nextVertexDataMark = nextRingIndex * cs_ResolutionRingVertexDataCount;
      // update indice array
      int startIndiceDataMark = ringIndex * cs_IndicesPerRing;
      int vertex = 0;
      int nextVertex = 0;
      int i = 0;

      for (int s = 0; s < ck_Resolution; s++) {
        vertex = startVertexDataMark + s;
        nextVertex = nextVertexDataMark + s;
        i = 6 * s + startIndiceDataMark;

        // Two triangles per segment, (v, n, v+1) and (v+1, n, n+1); ring 2 joined to ring 7 starts
        // 26, 91, 27, 27, 91, 92 at m_indices[144].
        m_indices[i] = vertex;
        m_indices[i + 1] = nextVertex;
        m_indices[i + 2] = vertex + 1;
        m_indices[i + 3] = vertex + 1;
        m_indices[i + 4] = nextVertex;
        m_indices[i + 5] = nextVertex + 1;
      }
    }

    public void RebuildTube(ushort id) {

      lock (m_lock) {
       RingIndex block = m_tubes.Get(id);
       BuildRings(block);
      }
    }

    /// <summary>
    /// Frees each ring by swap-removal: the table's last ring moves into the freed id, keeping ids
    /// packed for Draw's count-based range.
    /// </summary>
    public void RemoveTube(ushort id) {
      lock (m_lock) {
        RingIndex block = m_tubes.Get(id);
        int[] ringIds = block.RingIds;
        List<int> iV1UpdateVector = m_verticesToUpdate[0];
        List<int> iV2UpdateVector = m_verticesToUpdate[1];
        BitArray iV1WorkArray = m_verticesNeedUpdateData[0];
        BitArray iV2WorkArray = m_verticesNeedUpdateData[1];
        int ringCount = ringIds.Length;
        RingSlot lastRing;
        int lastRingId;
        for (int i = 0; i < ringCount; i++)
        {
          int ringId = ringIds[i];
          Guard.Require(ringId < cs_MaxTubeUnits);
          // Recomputed each pass because every pass shrinks the table by one.
          lastRingId = m_tubeUnitData.Count - 1;
          if (ringId != lastRingId)
          {
            lastRing = m_tubeUnitData[lastRingId];
            RingIndex lastBlock = m_tubes.Get(lastRing.TubeIndex);
            // Points the moved ring's owner at its new id; when the owner is this tube, this
            // writes into the ringIds array being walked, so a later pass finds the ring there.
            lastBlock.RingIds[lastRing.TubeVertexIndex - 1] = ringId;
            // Rings of the tube being removed need only the bookkeeping below, no vertex or index
            // work.
            if (lastRing.TubeIndex != id)
            {
              #region set renderrings, new ring in vertex buffer for update
              // Marks the new id dirty in both pairs so each gets the moved ring on its next
              // upload.
              iV1WorkArray.Set(ringId, true);
              iV2WorkArray.Set(ringId, true);
              iV1UpdateVector.Add(ringId);
              iV2UpdateVector.Add(ringId);

              int vdMarkStart = ringId * cs_ResolutionRingVertexDataCount;
              int vdMarkStop = vdMarkStart + cs_ResolutionRingVertexDataCount;
              int lastRingMarkStart = lastRing.RingIndex * cs_ResolutionRingVertexDataCount;
              // Moving ring 9 into ring 3 copies elements 117–129 to 39–51.
              for (int vdMark = vdMarkStart; vdMark < vdMarkStop; vdMark++)
              {
                m_verticesData[vdMark] = m_verticesData[lastRingMarkStart++];
              }

              // create index array
              if (lastRing.TubeVertexIndex >= lastBlock.RingIds.Length)
              {
                int iStart = ringId * cs_IndicesPerRing;
                int iStop = iStart + cs_IndicesPerRing;
                while (iStart < iStop)
                {
                  m_indices[iStart] = 0;
                  iStart++;
                }
              }
              else
              {
                int nextRingId = lastBlock.RingIds[lastRing.TubeVertexIndex];
                CreateNewTubeRing(ringId, nextRingId);
              }
              // The previous ring's indices still point at the old id, so they are rebuilt against
              // the new one and that ring is marked dirty.
              if (lastRing.TubeVertexIndex > 1)
              {
                int previousRingIdx = lastBlock.RingIds[lastRing.TubeVertexIndex - 2];
                Guard.Require(previousRingIdx < cs_MaxTubeUnits);
                iV1UpdateVector.Add(previousRingIdx);
                iV1WorkArray.Set(previousRingIdx, true);
                iV2UpdateVector.Add(previousRingIdx);
                iV2WorkArray.Set(previousRingIdx, true);
                CreateNewTubeRing(previousRingIdx, ringId);
              }
              #endregion
            }

            // RingSlot is a struct, so the updated copy must be written back to the list.
            lastRing.RingIndex = ringId;
            m_tubeUnitData[ringId] = lastRing;
            m_tubeUnitData.RemoveAt(lastRingId);
          }
          else
          {
            m_tubeUnitData.RemoveAt(ringId);
          }
        }
        m_tubes.Release(id);
      }
    }


    /// <summary>
    /// Appends the tube's rings to the table's end with consecutive ids; with 10 rings in use, a
    /// 3-ring tube gets ids 10, 11 and 12.
    /// </summary>
    public ushort AddTube(Vector3[] pts, float width, int type) {
      ushort tubeArrayIndex;
      RingSlot slot;
      RingIndex tube;
      int[] ringIds;
      int ringCount;

      lock (m_lock) {
        tubeArrayIndex = m_tubes.Acquire();
        Guard.Require(type < m_RingDivisions);
        // Type 1 with 4 divisions gives 0.25.
        float unitFactor = ((float)type) / m_RingDivisions;
		
        tube = new RingIndex(pts, width, unitFactor, tubeArrayIndex);
        ringIds = tube.RingIds;
        ringCount = ringIds.Length;
        // Rejects a tube that would push the table past 31,999 rings.
        Guard.Require((m_tubeUnitData.Count + ringCount <= cs_MaxTubeUnits));
        slot = new RingSlot();
        slot.TubeIndex = tubeArrayIndex;
        for (int i = 0; i < ringCount; i++) {
          // Stored 1-based; RemoveTube subtracts 1 to reach RingIds.
          slot.TubeVertexIndex = (ushort)(i + 1);
          // The new id is the count before Add, written into both the slot and the tube's RingIds.
          slot.RingIndex = ringIds[i] = m_tubeUnitData.Count;

          m_tubeUnitData.Add(slot);
        }
        BuildRings(tube);
        m_tubes.items[tubeArrayIndex] = tube;
      }
      return tubeArrayIndex;
    }

    /// <summary>
    /// Returns the RingIndex behind the id, typed as object, without taking the lock.
    /// </summary>
    public object GetTube(ushort tubeId) {
      return m_tubes.Get(tubeId);
    }
  }
}
