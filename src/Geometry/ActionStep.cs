/*
 * Binds a named action to the data and context it will be raised with, plus the tick interval it
 * occupies; Execute raises the action with exactly those stored values.
 */
using System;

namespace Geometry
{
	public class ActionStep<TSource, TArgs, TData>
    {
        private readonly NamedAction<TSource, TArgs, TData> action;
        private TData actionData;
        private object context;
        private TickInterval interval;

        public ActionStep(NamedAction<TSource, TArgs, TData> action,
            TData actionData, object context, TickInterval interval)
        {
            if (action == null) throw new ArgumentNullException("action");
            // When TData is a value type this null comparison is always false, so only
            // reference-type data can trigger it; context, unlike data, may be null.
            if (actionData == null) throw new ArgumentNullException("actionData");
            this.action = action;
            this.actionData = actionData;
            this.context = context;
            this.interval = interval;
        }

        public NamedAction<TSource, TArgs, TData> GetAction() => action;

        public void Execute() => action.Raise(actionData, context);

        public TickInterval GetInterval() => interval;
    }
}
