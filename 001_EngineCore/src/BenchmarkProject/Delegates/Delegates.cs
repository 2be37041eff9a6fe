using System;
using System.Collections.Generic;
using System.Linq;

#region Delegates
namespace Geometry
{
    public class ActionQueue<A, T1, T2, T3>
    {
        private A _spec;
        private Tick _wait;
        private Tick _lastSchedule;
        private QueueRegistry<A, T1, T2, T3> _registry;
        private T3 _arg; private object _udata;

        private ScheduleCallback<ActionQueue<A, T1, T2, T3>> _starting;
        private ScheduleCallback<ActionQueue<A, T1, T2, T3>> _group_end;
        private ScheduledCallback<ActionQueue<A, T1, T2, T3>, NamedAction<T1, T2, T3>, T3> _handler;

        private bool _entered;
        private bool _in_group;
        private Queue<ScheduledEntry> _schedule = new Queue<ScheduledEntry>();

        public ActionQueue(A spec, QueueRegistry<A, T1, T2, T3> registry, T3 arg, object udata)
        {
            Guard.ThrowIfNotOfType((object)arg); Guard.ThrowIfNotOfType((object)registry);

            _spec = spec;
            _registry = registry;
            _arg = arg; _udata = udata;
        }

        public A GetKey() { return _spec; }
        public Tick GetCurrentTime() { return _wait; }
        public int GetCount() { if (_schedule == null) return 0; else return _schedule.Count; }
        public ScheduleCallback<ActionQueue<A, T1, T2, T3>> GetStarting() { return _starting; }
        public void SetStarting(ScheduleCallback<ActionQueue<A, T1, T2, T3>> a) { _starting = a; }
        public ScheduleCallback<ActionQueue<A, T1, T2, T3>> GetFinished() { return _group_end; }
        public void SetFinished(ScheduleCallback<ActionQueue<A, T1, T2, T3>> a) { _group_end = a; }
        public ScheduledCallback<ActionQueue<A, T1, T2, T3>, NamedAction<T1, T2, T3>, T3> GetHandler() { return _handler; }
        public void SetHandler(ScheduledCallback<ActionQueue<A, T1, T2, T3>, NamedAction<T1, T2, T3>, T3> a) { _handler = a; }
        public bool IsEnabled() { return _entered; }
        public void SetEnabled(bool value)
        {
            if (value)
            {
                if (_entered)
                    return;
                _entered = true;
                AddToUpdateList();
            }
            else
            {
                if (!_entered)
                    return;
                _entered = false;
                RemoveFromUpdateList();
            }
        }
        private void AddToUpdateList()
        {
            if (_in_group)
                return;
            if (_schedule.Count == 0)
                return;

            _in_group = true;
            _registry.AddQueue(this);
        }
        private void RemoveFromUpdateList()
        {
            if (!_in_group)
                return;

            _in_group = false;
            _registry.RemoveQueue(_spec);
        }
        public void Reset()
        {
            SetEnabled(false);
            _schedule.Clear();
        }
        public void Schedule(NamedAction<T1, T2, T3> a, Tick b, TickInterval e)
        {
            if (b < _wait || _schedule.Count == 0)
                _wait = b;

            if (_schedule.Count > 0)
            {
                if (b < _lastSchedule && b != Tick.Zero)
                {
                    throw new ApplicationException("Action scheduled to occur before the last scheduled action.");
                }
            }
            _lastSchedule = b;

            _schedule.Enqueue(new ScheduledEntry(a, b, e));

            if (_entered)
                AddToUpdateList();
        }
        public void Clear()
        {
            _schedule.Clear();
        }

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

            if (now < _wait)
                return true;

            ScheduledEntry schedule = _schedule.Peek();
            while (schedule != null && schedule.DueTime <= now)
            {
                _schedule.Dequeue();
                if (_handler != null)
                    _handler(this, schedule.DueTime, schedule.Action, _arg, _udata);
                schedule.Action.Raise(_arg, _udata);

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

            if (schedule != null)
            {
                _wait = schedule.DueTime;
                return true;
            }

            if (_schedule.Count > 0)
                return true;
            if (_group_end != null)
                _group_end(this);
            RemoveFromUpdateList();
            return false;
        }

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
