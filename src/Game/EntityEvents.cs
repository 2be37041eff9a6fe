/*
 * Five separate one-shot notification lists (created, activated, released, disposed, model
 * placed), each sending a Binding to UnitCallback listeners. Each list stays null until its first
 * Add call. Every Raise method goes through HandlerLists.InvokeAndClear, so listeners run once and
 * are then dropped. A listener that must hear a later raise has to register again. The one shared
 * lock inside HandlerLists guards all five lists.
 */
using System.Collections.Generic;

namespace Game
{
    public sealed class EntityEvents
    {
        /// <summary>
        /// Null means no listeners; HandlerLists creates the list on the first add and sets it back
        /// to null when it empties or is raised.
        /// </summary>
        private List<UnitCallback> createdHandlers = null;
        private List<UnitCallback> activatedHandlers = null;
        private List<UnitCallback> releasedHandlers = null;
        private List<UnitCallback> disposedHandlers = null;
        private List<UnitCallback> modelPlacedHandlers = null;

        public void AddCreatedListener(UnitCallback handler)
        {
            HandlerLists.AddHandler(ref createdHandlers, handler);
        }
        public void RemoveCreatedListener(UnitCallback handler)
        {
            HandlerLists.RemoveHandler(ref createdHandlers, handler);
        }
        /// <summary>
        /// Listeners added during this raise go into a fresh list, so they wait for the next raise
        /// instead of firing now.
        /// </summary>
        public void RaiseCreated(Binding binding)
        {
            HandlerLists.InvokeAndClear(ref createdHandlers, binding);
        }
        public void AddActivatedListener(UnitCallback handler)
        {
            HandlerLists.AddHandler(ref activatedHandlers, handler);
        }
        public void RemoveActivatedListener(UnitCallback handler)
        {
            HandlerLists.RemoveHandler(ref activatedHandlers, handler);
        }
        public void RaiseActivated(Binding binding)
        {
            HandlerLists.InvokeAndClear(ref activatedHandlers, binding);
        }
        public void AddReleasedListener(UnitCallback handler)
        {
            HandlerLists.AddHandler(ref releasedHandlers, handler);
        }
        public void RemoveReleasedListener(UnitCallback handler)
        {
            HandlerLists.RemoveHandler(ref releasedHandlers, handler);
        }
        public void RaiseReleased(Binding binding)
        {
            HandlerLists.InvokeAndClear(ref releasedHandlers, binding);
        }
        public void AddDisposedListener(UnitCallback handler)
        {
            HandlerLists.AddHandler(ref disposedHandlers, handler);
        }
        public void RemoveDisposedListener(UnitCallback handler)
        {
            HandlerLists.RemoveHandler(ref disposedHandlers, handler);
        }
        public void RaiseDisposed(Binding binding)
        {
            HandlerLists.InvokeAndClear(ref disposedHandlers, binding);
        }
        public void AddModelPlacedListener(UnitCallback handler)
        {
            HandlerLists.AddHandler(ref modelPlacedHandlers, handler);
        }
        public void RemoveModelPlacedListener(UnitCallback handler)
        {
            HandlerLists.RemoveHandler(ref modelPlacedHandlers, handler);
        }
        public void RaiseModelPlaced(Binding binding)
        {
            HandlerLists.InvokeAndClear(ref modelPlacedHandlers, binding);
        }
    }
}
