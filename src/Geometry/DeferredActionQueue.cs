/*
 * Holds callbacks in one list per priority index and runs them later, lowest index first and each
 * list in insertion order, then empties each list. Enqueue, Remove and RunAll lock the same array,
 * and Resize must run first, directly or through the sized constructor, because the parameterless
 * constructor leaves the array null. Resize replaces every list, dropping anything already queued.
 */
using System.Collections.Generic;

namespace Geometry
{
    public sealed class DeferredActionQueue
    {
        public delegate void Callback();



        private List<Callback>[] m_actions;



        public DeferredActionQueue()
        {
        }

        public DeferredActionQueue(int numberOfPriorities)
        {
            Resize(numberOfPriorities);
        }



        public void Resize(int numberOfPriorities)
        {
            m_actions = new List<Callback>[numberOfPriorities];

            while (numberOfPriorities-- > 0)
            {
                m_actions[numberOfPriorities] = new List<Callback>();
            }
        }

		public void RunAll()
		{
			lock (m_actions)
			{
				for (int i = 0; i < m_actions.Length; i++)
				{
					List<Callback> actionList = m_actions[i];

					// Count is re-read on each pass, so a callback that enqueues at the current
					// priority on the same thread runs in this pass before Clear.
					for (int j = 0; j < actionList.Count; j++)
					{
						actionList[j]();
					}

					actionList.Clear();
				}
			}
		}

		public void Enqueue(int priority, Callback action)
		{
			lock (m_actions)
			{
				m_actions[priority].Add(action);
			}
		}

        public void Remove(int priority, Callback action)
        {
            lock (m_actions)
            {
                m_actions[priority].Remove(action);
            }
        }
    }
}
