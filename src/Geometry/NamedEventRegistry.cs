/*
 * Routes raised events by id. A NamedEventRegistry holds at most one NamedEvent per id and
 * forwards Raise to it, while a NamedEventCollection passes each Raise on to every registry it
 * holds, in the order they were added.
 */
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

        public void Add(NamedEvent<A> namedEvent)
        {
            // Duplicates are refused rather than replaced, so an id keeps mapping to the event
            // added first until that event is removed.
            if (events.ContainsKey(namedEvent.EventId))
                throw new ArgumentException("The specified event ID is already in use. Configure a named event with multiple handlers if support for multiple responses to an event is required.");
            
            events[namedEvent.EventId] = namedEvent;
        }

        public void Remove(NamedEvent<A> namedEvent)
        {
            NamedEvent<A> registered;

            if (!events.TryGetValue(namedEvent.EventId, out registered))
                throw new ArgumentException("The specified event id was not found within this collection.");

            // Removal needs the very same instance, not just a matching id, so passing a different
            // event with that id throws and leaves the registered one in place.
            if (!ReferenceEquals(registered, namedEvent))
                throw new ArgumentException("The specified event does not match the event with the same Id found in this collection.");

            events.Remove(namedEvent.EventId);
        }

        public void Raise(A eventId, object sender, EventArgs e)
        {
            NamedEvent<A> namedEvent;
            
            // An id with no registered event is ignored rather than treated as an error.
            if (events.TryGetValue(eventId, out namedEvent))
                namedEvent.RaiseEvent(sender, e);
        }
    }

    /// <summary>
    /// Contains a collection of named event registries.
    /// </summary>
    public class NamedEventCollection<EventType>
    {
        private List<NamedEventRegistry<EventType>> registries = new List<NamedEventRegistry<EventType>>();

        public void Raise(EventType eventId, object sender, EventArgs e)
        {
            for (int i = 0; i < registries.Count; i++)
                registries[i].Raise(eventId, sender, e);
            
        }

        /// <summary>
        /// There is no duplicate check: a registry added twice receives each Raise twice, and
        /// Remove takes out one copy at a time.
        /// </summary>
        public void Add(NamedEventRegistry<EventType> registry)
        {
            registries.Add(registry);
        }

        public void Remove(NamedEventRegistry<EventType> registry)
        {
            if (!registries.Remove(registry))
                throw new ArgumentException("The specified NamedEventCollection does not exist in this container.");
        }
    }
}
