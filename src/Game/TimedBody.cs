/*
 * Base class for bodies that hold a tick interval built from a tick count, together with a public
 * Dimensions state. Subclasses, such as those used by VehicleBinding, hand that state on by
 * reference.
 */
using Geometry;

namespace Game
{
    public abstract class TimedBody
    {
        private TickInterval time;
        public Dimensions state;

        protected TimedBody(long ticks, ref Dimensions state)
        {
            this.time = new TickInterval(ticks);
            this.state = state;
        }

        public TickInterval GetTime()
        {
            return this.time;
        }
    }
}
