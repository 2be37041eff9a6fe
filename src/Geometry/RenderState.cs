/*
 * Stores a single static Thread reference, read and replaced through RenderThread without locking.
 */
using System.Threading;

namespace Geometry
{
    public sealed class RenderState
    {
        private static Thread renderThread;

        public static Thread RenderThread
        {
            get { return renderThread; }
            set { renderThread = value; }
        }
    }
}
