 using System;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework.Graphics;

namespace Geometry
{
    public sealed class GraphicsHost
    {
        private RenderState2 state = new RenderState2();
        public GraphicsDevice Device;
        private Action<GraphicsHost> changed;

        public RenderState2 State => state;

        public event Action<GraphicsHost> Changed
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                changed += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                changed -= value;
            }
        }

        public void RaiseChanged()
        {
            if (changed != null)
                changed(this);
        }
    }
}
