using System;
using System.Runtime.CompilerServices;

namespace Geometry
{
    /// <summary>
    /// This is the class behind all the action events
    /// </summary>
    /// <typeparam name="A">Event Identifier type</typeparam>
    /// <typeparam name="T1">Event Type type</typeparam>
    /// <typeparam name="T2">Suscriber type (interactive object)</typeparam>
    public class NamedAction<A, T1, T2>
    {
        private readonly A key;
        private readonly T1 eventType;

        /// <summary>
        /// The delegate which holds actions.
        /// </summary>
        private DataCallback<T2> actions;

        public NamedAction(T1 eventType, A key)
        {
            this.eventType = eventType;
            this.key = key;
        }


        public NamedAction(T1 eventType, A key, DataCallback<T2> action)
        {
            this.eventType = eventType;
            this.key = key;
            // actions is null here, so this just sets the single action.
            actions += action;
        }

        public A Key
        {
            get { return key; }
        }

        public T1 Group
        {
            get { return eventType; }
        }

        /// <summary>
        /// Adds an action to the objects capabilities
        /// </summary>
        /// <param name="act">The action</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddHandler(DataCallback<T2> act)
        {
            actions += act;
        }

        /// <summary>
        /// Synchronized locks on this instance, so concurrent adds and removes on one action do not
        /// lose each other's delegate updates.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveHandler(DataCallback<T2> act)
        {
            actions -= act;
        }

        /// <summary>
        /// Fires the event
        /// </summary>
        /// <param name="subscriber">The suscriber</param>
        /// <param name="sender">The event sender</param>
        public void Raise(T2 subscriber, Object sender)
        {
            // Copying to a local means a handler removed on another thread between the check and
            // the call cannot lead to a null call.
            DataCallback<T2> handler = actions;
            if (handler != null)
            {
                handler(subscriber, sender);
            }
        }
    }
}
