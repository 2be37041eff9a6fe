using System.Collections.Generic;

#region Ordering
namespace Geometry
{
    public class QueueRegistry<A, T1, T2, T3>
    {
        private SortedList<A, ActionQueue<A, T1, T2, T3>> _actions = new SortedList<A, ActionQueue<A, T1, T2, T3>>();

        internal void AddQueue(ActionQueue<A, T1, T2, T3> sa) { lock (_actions) _actions.Add(sa.GetKey(), sa); }
        internal void RemoveQueue(A sa) { lock (_actions) _actions.Remove(sa); }

        public void DispatchAll(Tick now)
        {
            ActionQueue<A, T1, T2, T3>[] array = null;
            int len = 0;
            lock (_actions)
            {
                IList<ActionQueue<A, T1, T2, T3>> tsa = _actions.Values;
                for (int i = 0; i < tsa.Count; i++)
                {
                    ActionQueue<A, T1, T2, T3> entry = tsa[i];
                    if (entry.GetCurrentTime() > now)
                    {
                        continue;
                    }
                    else
                    {
                        if (len == 0)
                            array = new ActionQueue<A, T1, T2, T3>[tsa.Count];
                        array[len++] = entry;
                    }
                }
            }

            for (int k = 0; k < len; k++)
                array[k].TryDispatch(now);
        }
    }

    public class PeriodicQueueTable<A, T1, T2, T3>
    {
        private Dictionary<uint, QueueRegistry<A, T1, T2, T3>> _engines = new Dictionary<uint, QueueRegistry<A, T1, T2, T3>>();

        public void AddQueues(uint a, QueueRegistry<A, T1, T2, T3> b) { _engines.Add(a, b); }
        public void RemoveQueues(uint a) { _engines.Remove(a); }
        public QueueRegistry<A, T1, T2, T3> GetQueues(uint a) { if (!_engines.ContainsKey(a)) return null; return _engines[a]; }

        public void DispatchDue(Tick now)
        {
            foreach (KeyValuePair<uint, QueueRegistry<A, T1, T2, T3>> kvp in _engines)
                if (kvp.Key == 0 || now.Value % kvp.Key == 0)
                    kvp.Value.DispatchAll(now);
        }
    }
}
#endregion
