namespace Geometry
{
    /// <summary>
    /// A participant in the phased updates of an UpdateScheduler. Handlers are
    /// added and removed through the scheduler's pending lists and take effect
    /// at its next Flush; the scheduler then raises them in their phase.
    /// </summary>
    public class SceneNode
    {
        public delegate void NodeHandler(SceneNode sender);

        private readonly UpdateScheduler scheduler;
        private readonly Id<SceneNode> selfHandle = Id<SceneNode>.Create();
        /// <summary>
        /// One slot per phase, indexed by the phase's integer value, so every UpdatePhase value
        /// must be below 7.
        /// </summary>
        private readonly NodeHandler[] handlers = new NodeHandler[7];
        private readonly ScheduledActionGroup actions = new ScheduledActionGroup();

        public SceneNode(UpdateScheduler scheduler)
        {
            this.scheduler = scheduler;
        }

        public Id<SceneNode> SelfHandle => this.selfHandle;

        private readonly System.Collections.Generic.Dictionary<Id<ActionMarker>, object> properties =
            new System.Collections.Generic.Dictionary<Id<ActionMarker>, object>();

        /// <summary>
        /// The node's property bag, keyed by ids such as Actor.SharedIds.
        /// </summary>
        public System.Collections.Generic.Dictionary<Id<ActionMarker>, object> GetProperties() { return this.properties; }

        /// <summary>
        /// Drops the node's properties once its owner is disposed.
        /// </summary>
        public void DisposeEntity() { this.properties.Clear(); }

        /// <summary>
        /// Raised once a frame, in the physics phase, while the node is attached.
        /// </summary>
        public event NodeHandler PhysicsUpdate
        {
            add { AddHandler(UpdateScheduler.UpdatePhase.Physics, value); }
            remove { RemoveHandler(UpdateScheduler.UpdatePhase.Physics, value); }
        }

        public void AddHandler(UpdateScheduler.UpdatePhase phase, NodeHandler handler)
        {
            this.scheduler.QueueAdd(new UpdateScheduler.PendingEntry(this, phase, handler));
        }

        public void RemoveHandler(UpdateScheduler.UpdatePhase phase, NodeHandler handler)
        {
            this.scheduler.QueueRemove(new UpdateScheduler.PendingEntry(this, phase, handler));
        }

        /// <summary>
        /// Queues the node to leave every phase at the scheduler's next Flush.
        /// </summary>
        public void Release()
        {
            this.scheduler.QueueCompletion(this);
        }

        /// <summary>
        /// Invokes every handler combined for the phase in one call. A phase with no attached
        /// handler does nothing.
        /// </summary>
        public void Raise(UpdateScheduler.UpdatePhase phase)
        {
            NodeHandler handler = this.handlers[(int)phase];
            if (handler != null) { handler(this); }
        }

        internal void AttachHandler(UpdateScheduler.PendingEntry entry)
        {
            int phase = (int)entry.Phase;
            // The node registers with the scheduler only when the first handler for a phase
            // arrives, so it is listed once per phase however many handlers it holds.
            if (this.handlers[phase] == null) { this.scheduler.AddListener(entry.Phase, this); }
            this.handlers[phase] += entry.Handler;
        }

        internal void DetachHandler(UpdateScheduler.PendingEntry entry)
        {
            int phase = (int)entry.Phase;
            // Removing from a phase with no handlers does nothing, so RemoveListener is never
            // called for a node that was never listed.
            if (this.handlers[phase] == null) { return; }
            this.handlers[phase] -= entry.Handler;
            // Delegate subtraction gives null once the last handler is gone, and only then does
            // the node leave the phase's listener list. Removing a handler that was never attached
            // leaves the delegate unchanged.
            if (this.handlers[phase] == null) { this.scheduler.RemoveListener(entry.Phase, this); }
        }

        internal void ReleaseResources()
        {
            // Unregisters from each phase that still has handlers, then clears the slot. A later
            // DetachHandler for that phase then returns early.
            for (int phase = 0; phase < this.handlers.Length; ++phase)
            {
                if (this.handlers[phase] == null) { continue; }
                this.scheduler.RemoveListener((UpdateScheduler.UpdatePhase)phase, this);
                this.handlers[phase] = null;
            }
            // Attached schedules are reset and dropped, so releasing the node stops them.
            foreach (AgentActionSchedule schedule in this.schedules) { schedule.Reset(); }
            this.schedules.Clear();
        }

        private readonly System.Collections.Generic.List<AgentActionSchedule> schedules =
            new System.Collections.Generic.List<AgentActionSchedule>();

        /// <summary>
        /// Attaches a schedule that plays for this node; releasing the node stops it.
        /// </summary>
        public void Attach(AgentActionSchedule schedule) { this.schedules.Add(schedule); }

        public void AddAction(ScheduledAction action)
        {
            this.actions.AddAction(action);
        }

        /// <summary>
        /// The action registered on this node under the id, or null.
        /// </summary>
        public ScheduledAction Find(Id<ScheduledAction> id)
        {
            return (ScheduledAction)this.actions.FindAction(id);
        }
    }
}
