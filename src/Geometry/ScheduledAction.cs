/*
 * Binds the generic action types to concrete ones: actions keyed by Id<ScheduledAction>, grouped
 * by Id<ActionGroupTag> and raised with a SceneNode argument. It also declares the step, sequence
 * and batch containers built on those actions. ActionMarker, ActionGroupTag and ActionTagItem add
 * no members, and ActionGroupTag serves as the Id type argument that tells group Ids apart from
 * action Ids.
 */
using System;
using System.Collections.Generic;

namespace Geometry
{
    public sealed class ActionTagItem : ObservableDictionary<Actor, SceneNode>
    {
        public ActionTagItem()
        {
        }
    }

    public sealed class ActionMarker
    {
        public ActionMarker()
        {
        }
    }

    public sealed class ActionGroupTag
    {
        public ActionGroupTag()
        {
        }
    }

    public sealed class ScheduledAction : NamedAction<Id<ScheduledAction>, Id<ActionGroupTag>, SceneNode>
    {
        public ScheduledAction(Id<ActionGroupTag> group, Id<ScheduledAction> id)
            : base(group, id)
        {
        }

        /// <summary>
        /// Generates the action Id and writes it back through id, so the caller must pass an Id
        /// without a value. The base constructor runs first, so a new Id is created even when the
        /// check then throws.
        /// </summary>
        public ScheduledAction(Id<ActionGroupTag> group, ref Id<ScheduledAction> id)
            : base(group, Id<ScheduledAction>.Create())
        {
            if (id.HasValue)
                throw new ArgumentException("Action Id cannot be valid when using automatic Id assignment.");
            id = Key;
        }

        /// <summary>
        /// Works like the previous constructor but for both Ids: each must arrive without a value,
        /// and the generated group and action Ids are written back through the refs.
        /// </summary>
        public ScheduledAction(ref Id<ActionGroupTag> group, ref Id<ScheduledAction> id)
            : base(Id<ActionGroupTag>.Create(), Id<ScheduledAction>.Create())
        {
            if (id.HasValue)
                throw new ArgumentException("Action Id cannot be valid when using automatic Id assignment.");
            if (group.HasValue)
                throw new ArgumentException("Action group Id cannot be valid when using automatic Id assignment.");
            group = Group;
            id = Key;
        }

        /// <summary>
        /// Uses the given group and a newly created action Id.
        /// </summary>
        public ScheduledAction(Id<ActionGroupTag> group)
            : base(group, Id<ScheduledAction>.Create())
        {
        }

        /// <summary>
        /// Creates both a new group Id and a new action Id.
        /// </summary>
        public ScheduledAction()
            : base(Id<ActionGroupTag>.Create(), Id<ScheduledAction>.Create())
        {
        }

        /// <summary>
        /// Takes explicit Ids plus a DataCallback for SceneNode, all passed on to the base.
        /// </summary>
        public ScheduledAction(Id<ActionGroupTag> group, Id<ScheduledAction> id, DataCallback<SceneNode> callback)
            : base(group, id, callback)
        {
        }
    }

    public sealed class ScheduledActionGroup : NamedActionCollection<Id<ScheduledAction>, Id<ActionGroupTag>, SceneNode>
    {
        public ScheduledActionGroup()
        {
        }
    }

    public class ScheduledActionList<A> : ScopedPair<Id<ScheduledAction>, Id<ActionGroupTag>, SceneNode, A>
    {
        public ScheduledActionList(ScheduledActionCollection collection, A value)
            : base(collection, value)
        {
        }
    }

    public sealed class ScheduledActionItem : ActionStep<Id<ScheduledAction>, Id<ActionGroupTag>, SceneNode>
    {
        public ScheduledActionItem(NamedAction<Id<ScheduledAction>, Id<ActionGroupTag>, SceneNode> action, SceneNode node, object userData, TickInterval interval)
            : base(action, node, userData, interval)
        {
        }
    }

    public sealed class ScheduledActionCollection : ActionSequence<Id<ScheduledAction>, Id<ActionGroupTag>, SceneNode>
    {
        public ScheduledActionCollection(ICollection<ActionStep<Id<ScheduledAction>, Id<ActionGroupTag>, SceneNode>> steps)
            : base(steps)
        {
        }

        public ScheduledActionCollection(ActionStep<Id<ScheduledAction>, Id<ActionGroupTag>, SceneNode> step)
            : base(step)
        {
        }
    }

    public sealed class ScheduledActionSet : ActionBatch<Id<ScheduledAction>, Id<ActionGroupTag>, SceneNode>
    {
        public ScheduledActionSet()
        {
        }

        /// <summary>
        /// Wraps all the given steps in one ScheduledActionCollection and adds it to the batch as a
        /// single sequence.
        /// </summary>
        public void AddCollection(ICollection<ActionStep<Id<ScheduledAction>, Id<ActionGroupTag>, SceneNode>> steps)
        {
            base.AddSequence(new ScheduledActionCollection(steps));
        }
    }
}
