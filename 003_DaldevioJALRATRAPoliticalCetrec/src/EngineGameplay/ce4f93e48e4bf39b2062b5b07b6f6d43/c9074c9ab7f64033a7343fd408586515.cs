using System.Collections.Generic;

namespace Game
{
    public sealed class EntityEvents
    {
        private List<UnitCallback> createdHandlers = null;
        private List<UnitCallback> destroyedHandlers = null;
        private List<UnitCallback> updatedHandlers = null;
        private List<UnitCallback> damagedHandlers = null;
        private List<UnitCallback> removedHandlers = null;

        public void AddCreatedListener(UnitCallback handler)
        {
            HandlerLists.AddHandler(ref createdHandlers, handler);
        }
        public void RemoveCreatedListener(UnitCallback handler)
        {
            HandlerLists.RemoveHandler(ref createdHandlers, handler);
        }
        public void RaiseCreated(Binding binding)
        {
            HandlerLists.InvokeAndClear(ref createdHandlers, binding);
        }
        public void AddDestroyedListener(UnitCallback handler)
        {
            HandlerLists.AddHandler(ref destroyedHandlers, handler);
        }
        public void RemoveDestroyedListener(UnitCallback handler)
        {
            HandlerLists.RemoveHandler(ref destroyedHandlers, handler);
        }
        public void RaiseDestroyed(Binding binding)
        {
            HandlerLists.InvokeAndClear(ref destroyedHandlers, binding);
        }
        public void AddUpdatedListener(UnitCallback handler)
        {
            HandlerLists.AddHandler(ref updatedHandlers, handler);
        }
        public void RemoveUpdatedListener(UnitCallback handler)
        {
            HandlerLists.RemoveHandler(ref updatedHandlers, handler);
        }
        public void RaiseUpdated(Binding binding)
        {
            HandlerLists.InvokeAndClear(ref updatedHandlers, binding);
        }
        public void AddDamagedListener(UnitCallback handler)
        {
            HandlerLists.AddHandler(ref damagedHandlers, handler);
        }
        public void RemoveDamagedListener(UnitCallback handler)
        {
            HandlerLists.RemoveHandler(ref damagedHandlers, handler);
        }
        public void RaiseDamaged(Binding binding)
        {
            HandlerLists.InvokeAndClear(ref damagedHandlers, binding);
        }
        public void AddRemovedListener(UnitCallback handler)
        {
            HandlerLists.AddHandler(ref removedHandlers, handler);
        }
        public void RemoveRemovedListener(UnitCallback handler)
        {
            HandlerLists.RemoveHandler(ref removedHandlers, handler);
        }
        public void RaiseRemoved(Binding binding)
        {
            HandlerLists.InvokeAndClear(ref removedHandlers, binding);
        }
    }
}
