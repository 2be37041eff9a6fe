/*
 * Schedules callbacks through a shared ActionDispatcher. Post adds an action to a pending set and,
 * when that set had been empty, runs the pending actions at once on the calling thread while still
 * holding the set's lock. DeferredRelay and ActionQueue each buffer their own work, post a single
 * Flush when their buffer goes from empty to one entry, and cancel that Flush after draining. Both
 * must be empty before Dispose. The dispatcher owns one relay and one queue, built in its
 * constructor with itself as their dispatcher.
 */
using System;
using System.Collections.Generic;
using Geometry;

namespace App.Beams
{
   
    /// <summary>
    /// Buffers items and hands each to handler in a later Flush. Only the first item of a batch
    /// posts Flush; later items wait in the buffer until it runs.
    /// </summary>
    public sealed class DeferredRelay<T> : IDisposable
    {
        protected Action<T> handler;
        private ActionDispatcher dispatcher;
        private ItemSet<T> pending = new ItemSet<T>();
        public DeferredRelay(ActionDispatcher dispatcher, Action<T> handler)
        {
            Guard.ThrowIfNull(dispatcher);
            Guard.ThrowIfNull(handler);
            this.handler = handler;
            this.dispatcher = dispatcher;
        }
        public void Dispose()
        {
            Guard.ThrowIfNull(pending);
            lock (pending)
            {
                // Requires every relayed item to have been flushed before teardown.
                Guard.Require(pending.Count == 0);
                pending = null;
            }
            dispatcher.Cancel(Flush);
            dispatcher = null;
            handler = null;
        }

        public void Relay(T item)
        {
            lock (pending)
            {
                pending.Add(item);
                if (pending.Count == 1)
                    dispatcher.Post(Flush);
            }
        }

        internal void Flush()
        {
            lock (pending)
            {
                Guard.Require(pending.Count > 0);
                // The buffer is copied and cleared before any handler runs, so an item relayed
                // from inside a handler starts a new batch instead of joining the array being
                // walked.
                var items = pending.ToArray();
                pending.Clear();
                // Removes Flush from the dispatcher's pending set, so a later run does not reach
                // the Count > 0 check with an empty buffer.
                dispatcher.Cancel(Flush);
                for (int i = 0; i < items.Length; i++)
                    handler(items[i]);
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
                // Only the post that makes the set non-empty drains it. An action that posts again
                // while running re-enters here, because Monitor locks are reentrant on the same
                // thread.
                if (pending.Count == 1)
                    RunPending();
            }
        }

        public void Cancel(Action action)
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
            // Repeat calls return here, so the relay and the queue are disposed once. Each of them
            // requires its buffer to be empty.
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
            Guard.ThrowIfNull(dispatcher);
            this.dispatcher = dispatcher;
        }

        public void Dispose()
        {
            Guard.ThrowIfNull(actions);
            lock (actions)
            {
                Guard.Require(actions.Count == 0);
                actions = null;
            }
            dispatcher.Cancel(Flush);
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
                // Count is read on every pass, so an action enqueued by another action on this
                // thread runs in the same flush. Clear comes only after all of them have run.
                for (int i = 0; i < actions.Count; i++)
                    actions[i]();
                actions.Clear();
                dispatcher.Cancel(Flush);
            }
        }
    }
}
