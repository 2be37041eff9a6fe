 /*
  * Holds the per-draw matrices, game time and shader offset and scale vectors; CombineMatrices
  * must run after World or View changes to refresh WorldView.
  */
 using Microsoft.Xna.Framework;

namespace Geometry
{
    public sealed class ShaderParameters
    {
        public Vector4 Offset = new Vector4(0f, 0f, 0f, 0f);
        public Vector4 Scale = new Vector4(0f, 0f, 0f, 0f);
    }

    public sealed class DrawState
    {
        public Matrix World;
        public Matrix View;
        public Matrix WorldView;
        public GameTime Time;
        public ShaderParameters Parameters = new ShaderParameters();
        public void CombineMatrices()
        {
            // In XNA's row-vector convention, World is applied first, then View.
            WorldView = World * View;
        }
    }
}
