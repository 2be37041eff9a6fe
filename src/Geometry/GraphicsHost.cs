 /*
  * Owns one DrawState and a graphics device reference, and lets listeners subscribe to a Changed
  * notification that RaiseChanged fires with the host itself as argument.
  */
 using System;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework.Graphics;

namespace Geometry
{
    public sealed class GraphicsHost
    {
        private DrawState state = new DrawState();
        public GraphicsDevice Device;
        private Action<GraphicsHost> changed;

        public DrawState State => state;

        public event Action<GraphicsHost> Changed
        {
            // Synchronized accessors lock on the instance, so concurrent subscribers cannot lose
            // each other's handlers.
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
            // With no subscribers the delegate is null and nothing is called.
            if (changed != null)
                changed(this);
        }
    }
}
