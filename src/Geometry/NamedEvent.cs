using System;

namespace Geometry
{
    /// <summary>
    /// An event known by its id; it calls each of its handlers when raised.
    /// </summary>
    public sealed class NamedEvent<A>
    {
        public readonly A EventId;

        public event EventHandler Handlers;

        public NamedEvent(A eventId)
        {
            EventId = eventId;
        }

        public void RaiseEvent(object sender, EventArgs e)
        {
            // Copied to a local so a handler removed after the null check cannot lead to a null
            // call.
            EventHandler handlers = Handlers;
            if (handlers != null)
                handlers(sender, e);
        }
    }
}
