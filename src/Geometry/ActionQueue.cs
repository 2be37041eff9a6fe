/*
 * Keeps a list of timed actions for one key and raises each action once its tick is reached.
 * Schedule appends entries and rejects any due tick earlier than the previous one, except
 * Tick.Zero. While the queue is enabled and holds entries, it is registered with its
 * QueueRegistry, which calls TryDispatch with the current tick. TryDispatch raises every due entry
 * and puts repeating entries back at their next due tick. It removes the queue from the registry
 * when the queue is disabled or has drained. The key must be unique within the registry, because
 * registration adds the queue to a sorted list under that key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

#region Delegates
namespace Geometry
{
    public class ActionQueue<A, T1, T2, T3>
    {
        private A _key;
        /// <summary>
        /// The earliest tick at which TryDispatch has work to do; the registry compares it with the
        /// current tick to decide whether to call this queue at all.
        /// </summary>
        private Tick _nextDue;
        /// <summary>
        /// The due tick of the latest Schedule call, used to keep appended entries in
        /// non-decreasing order.
        /// </summary>
        private Tick _lastSchedule;
        private QueueRegistry<A, T1, T2, T3> _registry;
        /// <summary>
        /// Passed unchanged to the handler and to every action that is raised.
        /// </summary>
        private T3 _arg; private object _udata;

        private ScheduleCallback<ActionQueue<A, T1, T2, T3>> _starting;
        private ScheduleCallback<ActionQueue<A, T1, T2, T3>> _finished;
        private ScheduledCallback<ActionQueue<A, T1, T2, T3>, NamedAction<T1, T2, T3>, T3> _handler;

        private bool _enabled;
        /// <summary>
        /// Tracks whether the registry holds this queue, so AddQueue is never called twice for the
        /// same key, which would make the sorted list throw on a duplicate.
        /// </summary>
        private bool _registered;
        private Queue<ScheduledEntry> _schedule = new Queue<ScheduledEntry>();

        public ActionQueue(A key, QueueRegistry<A, T1, T2, T3> registry, T3 arg, object udata)
        {
            Guard.ThrowIfNull(arg); Guard.ThrowIfNull(registry);

            _key = key;
            _registry = registry;
            _arg = arg; _udata = udata;
        }

        public A GetKey() { return _key; }
        public Tick GetNextDueTime() { return _nextDue; }
        public int GetCount() { if (_schedule == null) return 0; else return _schedule.Count; }
        public ScheduleCallback<ActionQueue<A, T1, T2, T3>> GetStarting() { return _starting; }
        public void SetStarting(ScheduleCallback<ActionQueue<A, T1, T2, T3>> callback) { _starting = callback; }
        public ScheduleCallback<ActionQueue<A, T1, T2, T3>> GetFinished() { return _finished; }
        public void SetFinished(ScheduleCallback<ActionQueue<A, T1, T2, T3>> callback) { _finished = callback; }
        public ScheduledCallback<ActionQueue<A, T1, T2, T3>, NamedAction<T1, T2, T3>, T3> GetHandler() { return _handler; }
        public void SetHandler(ScheduledCallback<ActionQueue<A, T1, T2, T3>, NamedAction<T1, T2, T3>, T3> handler) { _handler = handler; }
        public bool IsEnabled() { return _enabled; }
        /// <summary>
        /// Enabling registers the queue only if it has entries, and disabling unregisters it at
        /// once; calling this again with the current value does nothing.
        /// </summary>
        public void SetEnabled(bool value)
        {
            if (value)
            {
                if (_enabled)
                    return;
                _enabled = true;
                AddToUpdateList();
            }
            else
            {
                if (!_enabled)
                    return;
                _enabled = false;
                RemoveFromUpdateList();
            }
        }
        private void AddToUpdateList()
        {
            if (_registered)
                return;
            // An empty queue stays out of the registry; Schedule registers it later, when the
            // first entry arrives on an enabled queue.
            if (_schedule.Count == 0)
                return;

            _registered = true;
            _registry.AddQueue(this);
        }
        private void RemoveFromUpdateList()
        {
            if (!_registered)
                return;

            _registered = false;
            _registry.RemoveQueue(_key);
        }
        /// <summary>
        /// Disables before clearing, so the queue also leaves the registry. Clear alone drops the
        /// entries but keeps the registration, which TryDispatch removes on its next call when it
        /// finds the queue empty.
        /// </summary>
        public void Reset()
        {
            SetEnabled(false);
            _schedule.Clear();
        }
        public void Schedule(NamedAction<T1, T2, T3> action, Tick dueTime, TickInterval period)
        {
            // When the queue has entries, _nextDue only moves earlier; when it is empty, _nextDue
            // is reset to the new entry's tick.
            if (dueTime < _nextDue || _schedule.Count == 0)
                _nextDue = dueTime;

            if (_schedule.Count > 0)
            {
                // Tick.Zero is exempt from the order check; for a repeating entry, TryDispatch
                // treats a zero due tick as the current tick when it computes the next run.
                if (dueTime < _lastSchedule && dueTime != Tick.Zero)
                {
                    throw new ApplicationException("Action scheduled to occur before the last scheduled action.");
                }
            }
            _lastSchedule = dueTime;

            _schedule.Enqueue(new ScheduledEntry(action, dueTime, period));

            if (_enabled)
                AddToUpdateList();
        }
        public void Clear()
        {
            _schedule.Clear();
        }

        /// <summary>
        /// Returns true while entries remain pending. Returns false once the queue is disabled,
        /// empty or fully drained, and in that case it has also removed itself from the registry.
        /// The starting callback runs on every call that gets past the enabled check, even when
        /// nothing is due.
        /// </summary>
        public bool TryDispatch(Tick now)
        {
            if (!IsEnabled())
            {
                RemoveFromUpdateList();
                return false;
            }

            if (_starting != null)
                _starting(this);

            if (_schedule.Count == 0)
            {
                RemoveFromUpdateList();
                return false;
            }

            // Nothing can be due before _nextDue, so the queue returns early and stays registered.
            if (now < _nextDue)
                return true;

            ScheduledEntry schedule = _schedule.Peek();
            // Entries are raised in queue order until the head lies in the future, and the handler
            // sees each entry before its action is raised.
            while (schedule != null && schedule.DueTime <= now)
            {
                _schedule.Dequeue();
                if (_handler != null)
                    _handler(this, schedule.DueTime, schedule.Action, _arg, _udata);
                schedule.Action.Raise(_arg, _udata);

                // Only a positive period repeats; a zero or negative period raises the entry once.
                // Example: an entry due at 10 with period 3, dispatched at tick 20, is raised at
                // 10, 13, 16 and 19 within this one call and is left due at 22, because the loop
                // checks each new due tick again.
                if ((double)schedule.Period > 0)
                {
                    if (schedule.DueTime == Tick.Zero)
                        schedule.DueTime = now;
                    schedule.DueTime = schedule.DueTime + schedule.Period;

                    // back in due order, behind the entries due at the same time
                    _schedule = new Queue<ScheduledEntry>(_schedule.Concat(new[] { schedule }).OrderBy(s => s.DueTime));
                }

                if (_schedule.Count > 0)
                    schedule = _schedule.Peek();
                else schedule = null;
            }

            // schedule is non-null only when the head is still in the future, and its tick becomes
            // the new _nextDue.
            if (schedule != null)
            {
                _nextDue = schedule.DueTime;
                return true;
            }

            if (_schedule.Count > 0)
                return true;
            // Reached once every entry has been raised and none repeats: finished runs, then the
            // queue unregisters.
            if (_finished != null)
                _finished(this);
            RemoveFromUpdateList();
            return false;
        }

        /// <summary>
        /// Entries are mutable, and a repeating entry is reused with its DueTime advanced.
        /// </summary>
        private sealed class ScheduledEntry
        {
            public NamedAction<T1, T2, T3> Action;
            public Tick DueTime;
            public TickInterval Period;

            public ScheduledEntry(NamedAction<T1, T2, T3> action, Tick dueTime, TickInterval period)
            {
                Action = action;
                DueTime = dueTime;
                Period = period;
            }
        }
    }
}
#endregion
