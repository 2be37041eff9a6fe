#region Using Statements

using System;
using System.Collections.Generic;

#endregion

namespace Geometry
{
    /// <summary>
    /// Contains a collection of named events.
    /// </summary>
    public sealed class NamedEventRegistry<A>
    {
        private Dictionary<A, NamedEvent<A>> events = new Dictionary<A, NamedEvent<A>>();

        public void Add(NamedEvent<A> e)
        {
            if (events.ContainsKey(e.Event))
                throw new ArgumentException("The specified event ID is already in use. Configure a named event with multiple handlers if support for multiple responses to an event is required.");
            
            events[e.Event] = e;
        }

        public void Remove(NamedEvent<A> e)
        {
            NamedEvent<A> NamedEvent;

            if (!events.TryGetValue(e.Event, out NamedEvent))
                throw new ArgumentException("The specified event id was not found within this collection.");

            if (!ReferenceEquals(NamedEvent, e))
                throw new ArgumentException("The specified event does not match the event with the same Id found in this collection.");

            events.Remove(e.Event);
        }

        public void Raise(A eventId, object sender, EventArgs e)
        {
            NamedEvent<A> NamedEvent;
            
            if (events.TryGetValue(eventId, out NamedEvent))
                NamedEvent.RaiseEvent(sender, e);
        }
    }

    /// <summary>
    /// Contains a collection of named event registries.
    /// </summary>
    public class NamedEventCollection<EventType>
    {
        private List<NamedEventRegistry<EventType>> collections = new List<NamedEventRegistry<EventType>>();

        public void Raise(EventType eventId, object sender, EventArgs e)
        {
            for (int i = 0; i < collections.Count; i++)
                collections[i].Raise(eventId, sender, e);
            
        }

        public void Add(NamedEventRegistry<EventType> c)
        {
            collections.Add(c);
        }

        public void Remove(NamedEventRegistry<EventType> c)
        {
            if (!collections.Remove(c))
                throw new ArgumentException("The specified NamedEventCollection does not exist in this container.");
        }
    }
}
