using System;
using System.Collections.Generic;
using Geometry;

namespace App.Beams
{
   
    public sealed class DeferredRelay<T> : IDisposable
    {
        protected Action<T> handler;
        private ActionDispatcher dispatcher;
        private ItemSet<T> _list = new ItemSet<T>();
        public DeferredRelay(ActionDispatcher dispatcher, Action<T> handler)
        {
            Guard.ThrowIfNotOfType(dispatcher);
            Guard.ThrowIfNotOfType(handler);
            this.handler = handler;
            this.dispatcher = dispatcher;
        }
        public void Dispose()
        {
            Guard.ThrowIfNotOfType(_list);
            lock (_list)
            {
                Guard.Require(_list.Count == 0);
                _list = null;
            }
            dispatcher.Enqueue(Flush);
            dispatcher = null;
            handler = null;
        }

        public void Relay(T e)
        {
            lock (_list)
            {
                _list.Add(e);
                if (_list.Count == 1)
                    dispatcher.Post(Flush);
            }
        }

        internal void Flush()
        {
            lock (_list)
            {
                Guard.Require(_list.Count > 0);
                var vLen = _list.ToArray();
                _list.Clear();
                dispatcher.Enqueue(Flush);
                for (int i = 0; i < vLen.Length; i++)
                    handler(vLen[i]);
            }
        }
    }

    public sealed class ActionDispatcher : IDisposable
    {
        private bool disposed;
        private ActionQueue queue;
        private DeferredRelay<Action> relay;
        private ItemSet<Action> pending = new ItemSet<Action>();
        public ActionDispatcher()
        {
            queue = new ActionQueue(this);
            relay = new DeferredRelay<Action>(this, InvokeAction);
        }

        public void Post(Action action)
        {
            lock (pending)
            {
                pending.Add(action);
                if (pending.Count == 1)
                    RunPending();
            }
        }

        public void Enqueue(Action action)
        {
            lock (pending)
            {
                pending.Remove(action);
            }
        }

        private void RunPending()
        {
            Action[] actions;
            lock (pending)
            {
                actions = pending.ToArray();
                pending.Clear();
            }
            if (actions == null || actions.Length == 0)
                return;
            for (int i = 0; i < actions.Length; i++)
                actions[i]();
        }

        public ActionQueue Queue
        {
            get { return queue; }
        }

        public DeferredRelay<Action> Relay
        {
            get { return relay; }
        }

        private void InvokeAction(Action action)
        {
            action();
        }

        public void Dispose()
        {
            if (disposed)
                return;
            relay.Dispose();
            relay = null;
            queue.Dispose();
            queue = null;
            disposed = true;
        }
    }

    public sealed class ActionQueue : IDisposable
    {
        private ActionDispatcher dispatcher;
        private List<Action> actions = new List<Action>();
        public ActionQueue(ActionDispatcher dispatcher)
        {
            Guard.ThrowIfNotOfType(dispatcher);
            this.dispatcher = dispatcher;
        }

        public void Dispose()
        {
            Guard.ThrowIfNotOfType(actions);
            lock (actions)
            {
                Guard.Require(actions.Count == 0);
                actions = null;
            }
            dispatcher.Enqueue(Flush);
            dispatcher = null;
        }

        public void Enqueue(Action action)
        {
            lock (actions)
            {
                actions.Add(action);
                if (actions.Count == 1)
                    dispatcher.Post(Flush);
            }
        }

        private void Flush()
        {
            lock (actions)
            {
                Guard.Require(actions.Count > 0);
                for (int i = 0; i < actions.Count; i++)
                    actions[i]();
                actions.Clear();
                dispatcher.Enqueue(Flush);
            }
        }
    }
}
