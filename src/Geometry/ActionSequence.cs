/*
 * Freezes an ordered set of action steps into a fixed array and keeps the total of their tick
 * intervals, so the whole duration is known without walking the steps again. A sequence is built
 * either from any collection, such as a StepBuilder, or from a single step.
 */
using System.Collections.Generic;

namespace Geometry
{
	public class ActionSequence<TSource, TArgs, TData>
    {
        private ActionStep<TSource, TArgs, TData>[] steps;
        private TickInterval interval;

        public ActionSequence(ICollection<ActionStep<TSource, TArgs, TData>> collection)
        {
            steps = new ActionStep<TSource, TArgs, TData>[collection.Count];
            interval = TickInterval.Zero;
            int index = 0;
            foreach (var step in collection)
            {
                steps[index++] = step;
                // The running total starts at TickInterval.Zero and adds each step's interval in
                // the collection's own enumeration order, which is also the order the steps are
                // stored in.
                interval = interval + step.GetInterval();
            }
        }

        public ActionSequence(ActionStep<TSource, TArgs, TData> step)
        {
            steps = new ActionStep<TSource, TArgs, TData>[] { step };
            interval = step.GetInterval();
        }

        public ActionStep<TSource, TArgs, TData> this[int index] => steps[index];

        public int GetLength() => steps.Length;

        public TickInterval GetInterval() => interval;
    }
}
