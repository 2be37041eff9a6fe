/*
 * Holds action queues by key and dispatches the due ones on each tick. PeriodicQueueTable chooses
 * which registries run on a given tick from their period. Queues add and remove themselves through
 * the internal methods as they are enabled, filled or drained.
 */
using System.Collections.Generic;

#region Ordering
namespace Geometry
{
    public class QueueRegistry<A, T1, T2, T3>
    {
        private SortedList<A, ActionQueue<A, T1, T2, T3>> _queues = new SortedList<A, ActionQueue<A, T1, T2, T3>>();

        internal void AddQueue(ActionQueue<A, T1, T2, T3> queue) { lock (_queues) _queues.Add(queue.GetKey(), queue); }
        internal void RemoveQueue(A key) { lock (_queues) _queues.Remove(key); }

        public void DispatchAll(Tick now)
        {
            // Due queues are copied out under the lock and dispatched after it is released,
            // because TryDispatch can call RemoveQueue and change the list being walked. The array
            // is allocated only once a due queue is found, and it is sized for the case where
            // every queue is due.
            ActionQueue<A, T1, T2, T3>[] due = null;
            int len = 0;
            lock (_queues)
            {
                IList<ActionQueue<A, T1, T2, T3>> queues = _queues.Values;
                for (int i = 0; i < queues.Count; i++)
                {
                    ActionQueue<A, T1, T2, T3> entry = queues[i];
                    if (entry.GetNextDueTime() > now)
                    {
                        continue;
                    }
                    else
                    {
                        if (len == 0)
                            due = new ActionQueue<A, T1, T2, T3>[queues.Count];
                        due[len++] = entry;
                    }
                }
            }

            for (int k = 0; k < len; k++)
                due[k].TryDispatch(now);
        }
    }

    public class PeriodicQueueTable<A, T1, T2, T3>
    {
        private Dictionary<uint, QueueRegistry<A, T1, T2, T3>> _registries = new Dictionary<uint, QueueRegistry<A, T1, T2, T3>>();

        public void AddQueues(uint period, QueueRegistry<A, T1, T2, T3> queues) { _registries.Add(period, queues); }
        public void RemoveQueues(uint period) { _registries.Remove(period); }
        public QueueRegistry<A, T1, T2, T3> GetQueues(uint period) { if (!_registries.ContainsKey(period)) return null; return _registries[period]; }

        public void DispatchDue(Tick now)
        {
            foreach (KeyValuePair<uint, QueueRegistry<A, T1, T2, T3>> kvp in _registries)
                if (kvp.Key == 0 || now.Value % kvp.Key == 0)
                    kvp.Value.DispatchAll(now);
        }
    }
}
#endregion
