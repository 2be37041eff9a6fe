/*
 * Binds generic step, queue, registry and table bases to agent scheduling on SceneNode, keyed by
 * Id<ScheduledAction> and Id<ActionGroupTag>. AgentScheduleSet turns action ids into named actions
 * and builds ScheduledActionItem steps. AgentActionSchedule creates ScheduledAction instances and
 * schedules them at a tick. The remaining classes only fix type arguments and have empty
 * constructors.
 */
namespace Geometry
{
    public sealed class AgentScheduleSet:StepBuilder<Id<ScheduledAction>, Id<ActionGroupTag>, SceneNode>
    {
        public AgentScheduleSet(SceneNode node, object data):base(node,data)
        {
            
        }
        
        /// <summary>
        /// Supplies ScheduledActionItem as the concrete step type, passing the action, node, data
        /// and interval through unchanged.
        /// </summary>
        protected override ActionStep<Id<ScheduledAction>, Id<ActionGroupTag>, SceneNode> CreateStep
            (NamedAction<Id<ScheduledAction>, Id<ActionGroupTag>, SceneNode> action, SceneNode node, object data, TickInterval interval)
        {
            return new ScheduledActionItem(action,node,data,interval);
        }


        /// <summary>
        /// Resolves the id through GetActionData().Find, casts the result to the NamedAction type,
        /// and then delegates to the base AddStep. The overload below does the same but also
        /// forwards data.
        /// </summary>
        public void AddStep(Id<ScheduledAction> id, TickInterval interval)
        {
            AddStep((NamedAction<Id<ScheduledAction>, Id<ActionGroupTag>, SceneNode>)GetActionData().Find(id), interval);
        }
        
        public void AddStep(Id<ScheduledAction> id, TickInterval interval, object data)
        {
            AddStep((NamedAction<Id<ScheduledAction>, Id<ActionGroupTag>, SceneNode>)GetActionData().Find(id), interval, data);
        }
    }

    public sealed class AgentActionSchedule:ActionQueue<Id<AgentActionSchedule>, Id<ScheduledAction>, Id<ActionGroupTag>, SceneNode>
    {
        public AgentActionSchedule(Id<AgentActionSchedule> id, ScheduleFactory factory, SceneNode node, object data) : base(id, factory, node, data)
        {
        }

        // Redefinition of constructor if automatic Id assignment is used
        public AgentActionSchedule(ref Id<AgentActionSchedule> id, ScheduleFactory factory, SceneNode node, object data) : base(Id<AgentActionSchedule>.Create(), factory, node, data) 
        {
            // The caller's id must be empty on entry. After this check it receives the key
            // generated for the base constructor, so the caller learns the assigned Id.
            if (id.HasValue)
            {
                throw new System.ArgumentException("ScheduleId Id cannot be valid when using automatic Id assignment.");
            }

            id = GetKey();
        }

        public AgentActionSchedule(ScheduleFactory factory, SceneNode node, object data)
            : base(Id<AgentActionSchedule>.Create(), factory, node, data)
        {
        }
        
        public AgentActionSchedule(ScheduleFactory factory, SceneNode node)
            : base(Id<AgentActionSchedule>.Create(), factory, node, null)
        {
        }
        
        /// <summary>
        /// Creates a fresh ScheduledAction, hands it to Schedule with the given tick and interval,
        /// and returns that same instance so the caller can keep a reference to it.
        /// </summary>
        public ScheduledAction CreateAction(Tick tick, TickInterval interval)
        {
            ScheduledAction action = new ScheduledAction();
            Schedule(action, tick, interval);
            return action;
        }
    }

    public sealed class ScheduleFactory:QueueRegistry
    <Id<AgentActionSchedule>, Id<ScheduledAction>, Id<ActionGroupTag>, SceneNode>
    {
        public ScheduleFactory() : base()
        {
           
        }

        public AgentActionSchedule CreateSchedule(Id<AgentActionSchedule> id, SceneNode node, object data)
        {
            // Throws on every call. Schedules are built with an AgentActionSchedule constructor
            // instead.
            throw new System.ApplicationException("This function is redundant. Call AgentActionSchedule() constructor directly, using the collection as a parameter.");
        }
    }

    public sealed class AgentScheduleCollection:PeriodicQueueTable<Id<AgentActionSchedule>,
    Id<ScheduledAction>, Id<ActionGroupTag>, SceneNode>
    {
        public AgentScheduleCollection()
        {
        }
    }
    
    public sealed class ScheduleDefinition
    {
        public ScheduleDefinition()
        {
        }
    }
    
    public sealed class ScheduleDefinitionCollection : 
        NamedEventCollection<Id<ScheduleDefinition>>
    {
        public ScheduleDefinitionCollection()
        { 
            
        }
    }
}    
