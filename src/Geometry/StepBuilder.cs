/*
 * Collects action steps in a list and fills in a default data value and context for steps that do
 * not supply their own. Because it implements ICollection it can be passed straight to the
 * ActionSequence constructor, which copies the steps and sums their intervals. ActionBatch then
 * gathers finished sequences into an array that grows by one for each added sequence.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Geometry
{
    public class StepBuilder<TSource, TArgs, TData> : ICollection<ActionStep<TSource, TArgs, TData>>
    {
        private TData actionData;
        private object context;

        private readonly List<ActionStep<TSource, TArgs, TData>> steps
            = new List<ActionStep<TSource, TArgs, TData>>();

        public StepBuilder(TData actionData, object context)
        {
            this.actionData = actionData;
            this.context = context;
        }

        public IEnumerator<ActionStep<TSource, TArgs, TData>> GetEnumerator() => steps.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => steps.GetEnumerator();

        protected TData GetActionData() => actionData;

        /// <summary>
        /// Every AddStep overload goes through this overridable factory, so a subclass can return
        /// its own step type; the base version throws if action or data is null.
        /// </summary>
        protected virtual ActionStep<TSource, TArgs, TData> CreateStep(NamedAction<TSource, TArgs, TData> action,
                                                  TData data, object stepContext, TickInterval interval)
            => new ActionStep<TSource, TArgs, TData>(action, data, stepContext, interval);

        public void Add(ActionStep<TSource, TArgs, TData> actionStep) => steps.Add(actionStep);
        /// <summary>
        /// The parameter order differs from CreateStep: here interval comes before context and
        /// data, and the call reorders them.
        /// </summary>
        public void AddStep(NamedAction<TSource, TArgs, TData> action, TickInterval interval, object stepContext, TData data)
            => Add(CreateStep(action, data, stepContext, interval));

        /// <summary>
        /// Uses both of the builder's defaults, its context and its data; the next overload
        /// replaces only the context.
        /// </summary>
        public void AddStep(NamedAction<TSource, TArgs, TData> action, TickInterval interval)
            => AddStep(action, interval, context, actionData);

        public void AddStep(NamedAction<TSource, TArgs, TData> action, TickInterval interval, object stepContext)
            => AddStep(action, interval, stepContext, actionData);

        public void Clear() => steps.Clear();

        public bool Contains(ActionStep<TSource, TArgs, TData> actionStep) => steps.Contains(actionStep);

        public void CopyTo(ActionStep<TSource, TArgs, TData>[] array, int index) => steps.CopyTo(array, index);

        public int Count => steps.Count;

        public bool IsReadOnly => false;

        public bool Remove(ActionStep<TSource, TArgs, TData> item) => steps.Remove(item);
    }

	public class ActionBatch<TSource, TArgs, TData>
    {
        private ActionSequence<TSource, TArgs, TData>[] sequences;

        public ActionBatch() { }

        /// <summary>
        /// The caller's array is stored, not copied, until the first AddSequence replaces it with a
        /// resized copy.
        /// </summary>
        public ActionBatch(ActionSequence<TSource, TArgs, TData>[] sequences)
        {
            this.sequences = sequences;
        }

        public ActionSequence<TSource, TArgs, TData> this[int index] => sequences[index];

        /// <summary>
        /// With the parameterless constructor, sequences stays null until the first AddSequence, so
        /// this reports zero instead of throwing.
        /// </summary>
        public int GetLength() => sequences == null ? 0 : sequences.Length;

        public void AddSequence(ActionSequence<TSource, TArgs, TData> sequence)
        {
            // Array.Resize allocates a new array and copies every element, so each add costs time
            // in proportion to the current length.
            if (sequences == null)
                sequences = new ActionSequence<TSource, TArgs, TData>[1];
            else Array.Resize(ref sequences, sequences.Length + 1);
            sequences[sequences.Length - 1] = sequence;
        }
    }
}
