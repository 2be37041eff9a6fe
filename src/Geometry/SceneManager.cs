/*
 * Runs a scene of actors on its own worker task. Start registers BehaviorMethod with a
 * TaskContainer, and each QueueFrame call wakes that loop to advance the static global tick and
 * run ProcessFrame. ProcessFrame advances this manager's frame counter, dispatches due schedules,
 * runs the scheduler phases in a fixed order, drains actions queued from any thread, then signals
 * the registered wait handles. Adding, destroying, resetting and culling actors change the static
 * SphereIndex while holding stateMutex, and the ActorAdded and ActorRemoved events are raised only
 * after the mutex is released.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;

namespace Geometry {

/**
 * Handles a group of game actors.
 *
 * Keeps references to all spawned actors, keeps them updated and destroys
 * them.
 *
 * Creates its own thread for updating the scene each frame.
 */
public sealed class SceneManager : IBoundsProvider {

    public delegate void DeferredAction();

    /// <summary>
    /// These values are cast to uint and used as keys into scheduleCollection by
    /// GetComponentBucket, so the gaps between them do not matter.
    /// </summary>
    public enum ActorGroup : int {
        None       = 0,
        Static     = 1,
        Effects    = 10,
        Projectile = 142
    }

    /// <summary>
    /// Passed as the uniform extent around the origin when building the bounds handed to
    /// SphereIndex in the constructor.
    /// </summary>
    const float MAX_MOVE_TRESHOLD = 65536.0f;
    /// <summary>
    /// Sets the size of every fixed ushort buffer used by culling, so a cull that writes more than
    /// 2000 entries into one of them throws IndexOutOfRangeException.
    /// </summary>
    const int   MAX_UPDATE        = 2000;

    /// <summary>
    /// Static, so every SceneManager adds to it: each unpaused frame of any running manager adds
    /// behaviorInterval.
    /// </summary>
    private static Tick globalFrameCounter = new Tick(1ul);
    /// <summary>
    /// Static and shared, and each Start call appends its worker thread.
    /// </summary>
    private static List<Thread> threadList = new List<Thread>();

    WorkerThread        updateThread;
    bool                stopRequested = false, isPaused = false,
    isUpdateRunning = false;

    BoundingFrustum currentViewFrustrum;

    CollisionShape currentVisitedShape;

    /// <summary>
    /// cullCount carries across the passes of one QueueCull and is set back to 0 at its end.
    /// </summary>
    int                 visitCount = 0, cullCount = 0, addCount = 0;
    ushort[]            removeArray = null;
    int                 passCullableCount = 0;

    List<EventWaitHandle> userThreadList = new List<EventWaitHandle>();
    readonly Dictionary<Id<SceneNode>, SceneNode> dynamicActorTable =
        new Dictionary<Id<SceneNode>, SceneNode>();

    AgentScheduleCollection scheduleCollection = new AgentScheduleCollection();
    readonly TickInterval behaviorInterval = new TickInterval(15L);
    Tick frameCounter = new Tick(1ul);
    TaskContainer worker = new TaskContainer();

    public Mutex       stateMutex = new Mutex();

    UpdateScheduler scheduler = new UpdateScheduler();

    readonly ItemSet<DeferredAction> pendingActions = new ItemSet<DeferredAction>();
    readonly List<DeferredAction> pendBehavior = new List<DeferredAction>();

    readonly ushort[] behaviorUpdateList = new ushort[MAX_UPDATE];
    readonly ushort[] cullIndex = new ushort[MAX_UPDATE];
    ushort[] passCullableIndex = new ushort[MAX_UPDATE],
    childIndex = new ushort[MAX_UPDATE];

    public event ActorCallback ActorRemoved;
    public event ActorCallback ActorAdded;

    /// <summary>
    /// Initializes the static SphereIndex&lt;Actor&gt;, which every manager and every ActorCount
    /// call share.
    /// </summary>
    public SceneManager() {
        AABox2 bounds = AABox2.FromCenterAndUniformExtents(default(Vector2), MAX_MOVE_TRESHOLD);
        SphereIndex<Actor>.Initialize(1000, MAX_UPDATE, ref bounds, 2, 16f);
    }

    private void RegisterDynamicActor(SceneNode node) {
        dynamicActorTable[node.SelfHandle] = node;
    }

    private void RemoveDynamicActor(SceneNode node) {
        dynamicActorTable.Remove(node.SelfHandle);
    }

    private SceneNode RetrieveDynamicActorByDynamicActorID(
        Id<SceneNode> id) {
        return dynamicActorTable[id];
    }

    public Tick FrameCounter {
        get { return frameCounter; }
    }

    public static Tick GlobalFrameCounter {
        get { return globalFrameCounter; }
    }

    public bool IsActive {
        get { return isUpdateRunning && !stopRequested; }
    }

    public bool IsPaused {
        get { return isPaused; }
        set { isPaused = value; }
    }

    public bool IsRunning {
        get { return isUpdateRunning; }
        // Start already sets isUpdateRunning and returns early when it is set. Setting false
        // clears the flag before Stop requests the loop to end.
        set {
            if (value) {
                if (isUpdateRunning) {
                    return;
                }
                Start();
                isUpdateRunning = true;
                return;
            }
            if (!isUpdateRunning) {
                return;
            }
            isUpdateRunning = false;
            Stop();
        }
    }

    public static IEnumerable<Thread> Threads {
        get { return threadList; }
    }

    public static void ThrowError() {
        throw new ApplicationException();
    }

    /// <summary>
    /// updateThread is assigned only in Start, so calling this earlier throws
    /// NullReferenceException.
    /// </summary>
    public void AssertOnWorkerThread() {
        Thread current = Thread.CurrentThread;
        Guard.Require(updateThread.Thread() == current);
    }

    private void Log(string message) {
        Logger.Log(message);
    }

    // Handle beginning the main scene loop.
    public void Start() {
        // Stops a second call from adding another task to the worker.
        if (isUpdateRunning) {
            return;
        }
        isUpdateRunning = true;
        stopRequested = false;
        Log("Starting Actor Behavior Thread");

        // Start the thread.
        updateThread =
            worker.AddTask("Scene", new ParametersCallback(BehaviorMethod), null, 0, Priority.High);
        threadList.Add(updateThread.Thread());
        updateThread.SetPriority(ThreadPriority.AboveNormal);
    }

    /// <summary>
    /// The flag is set before the abort so that a loop waking up in BehaviorMethod sees it and
    /// exits without running another frame.
    /// </summary>
    public void Stop() {

        // Stop our variables.
        stopRequested = true;

        // Stop the thread.
        worker.AbortAll();
    }

    public bool HasPendingWork {
        get { return !worker.IsComplete; }
    }

    /// <summary>
    /// Each call lets the waiting loop run one pass, and it needs Start to have assigned
    /// updateThread.
    /// </summary>
    public void QueueFrame() {
        updateThread.QueueWork();
    }

    // Handle the main method of the scene thread.
    private void BehaviorMethod(InvokeEventArgs args) {
            while (!stopRequested) {

                // Blocks until QueueFrame wakes the loop, and the flag is checked again afterwards
                // because Stop may have been called during the wait.
                args.Source().WaitForWork();

                if (!stopRequested) {
                } else {
                    break;// Stop updating.
                }

                // A paused pass still uses up the queued wake-up, but neither counter advances and
                // no frame runs.
                if (isPaused) {
                    continue; // Update no further.
                }

                globalFrameCounter = globalFrameCounter + behaviorInterval;

                ProcessFrame();

            }

        // End of update method.
        isUpdateRunning = false;
    }

    /// <summary>
    /// System.Threading.Mutex belongs to the thread that owns it, so ReleaseLock must run on the
    /// thread that acquired the lock. The same thread may acquire it again, but it must then
    /// release it once for each acquire.
    /// </summary>
    public void AcquireLock() {
        stateMutex.WaitOne();
    }

    public void ReleaseLock() {
        stateMutex.ReleaseMutex();
    }

    /// <summary>
    /// Every registered handle is Set once at the end of each ProcessFrame.
    /// </summary>
    public void AddWaitHandle(EventWaitHandle handle) {
        lock (userThreadList) {
            userThreadList.Add(handle);
        }
    }

    public void RemoveWaitHandle(EventWaitHandle handle) {
        lock (userThreadList) {
            userThreadList.Remove(handle);
        }
    }

    public int ActorCount {
        get { return SphereIndex<Actor>.ItemCount(); }
    }

    private void UpdateActorBounds(SceneManager owner, Actor actor) {
        Guard.ThrowIfNull(owner);
        Guard.ThrowIfNull(actor);
        actor.UpdateSpatialBounds();
    }

    /// <summary>
    /// The keep flag is cleared first. An actor that still has a nonzero active count stays
    /// registered, and a later frustum QueueCull can remove it. ActorRemoved is raised in either
    /// case.
    /// </summary>
    public void DestroyActor(Actor actor) {
        Guard.ThrowIfNull(actor);
        AcquireLock();
        actor.SetKeepRegistered(false);
        if (actor.GetActiveCount() == 0u)
            actor.Unregister();
        ReleaseLock();

        if (ActorRemoved != null)
            ActorRemoved(actor);
    }

    /// <summary>
    /// The action runs on whichever thread next drains pendingActions in InternalBehavior.
    /// </summary>
    public void QueueDestroy(Actor actor) {
        QueueBehavior(new DeferredAction(() => DestroyActor(actor)));
    }

    private void ResetActors() {
        AcquireLock();
        // Takes a snapshot so the loop does not enumerate the index while it unregisters actors,
        // and the same list then drives the events.
        List<Actor> actors = new List<Actor>(SphereIndex<Actor>.Items());
        foreach (Actor actor in actors) {
            actor.SetKeepRegistered(false);
            if (actor.GetActiveCount() == 0u)
                actor.Unregister();
        }
        ReleaseLock();

        if (ActorRemoved != null) {
            foreach (Actor actor in actors)
                ActorRemoved(actor);
        }
    }

    public void AddActor(Actor actor) {
        Guard.ThrowIfNull(actor);
        // The keep flag is set before Register, so QueueCull skips this actor from the moment it
        // is added.
        actor.SetKeepRegistered(true);
        AcquireLock();
        actor.Register();
        ReleaseLock();

        if (ActorAdded != null)
            ActorAdded(actor);
    }

    public void AttachActor(Actor parent, Actor child) {
        Guard.ThrowIfNull(parent);
        Guard.ThrowIfNull(child);
        AcquireLock();
        parent.AddChild(child);
        ReleaseLock();
    }

    public void ResetActor(Actor actor) {
        Guard.ThrowIfNull(actor);
        AcquireLock();
        actor.Detach();
        ReleaseLock();
    }

    public UpdateScheduler Bounds() {
        return scheduler;
    }

    /// <summary>
    /// Runs the phases in a fixed order: SphereIndex updates and subscriber notification happen
    /// after Logic and before Animation, and the deferred actions and Flush come last.
    /// </summary>
    void InternalBehavior() {

        scheduler.RunPhase(UpdateScheduler.UpdatePhase.Input);
        scheduler.RunPhase(UpdateScheduler.UpdatePhase.Physics);
        scheduler.RunPhase(UpdateScheduler.UpdatePhase.Logic);
        SphereIndex<Actor>.PendingUpdates.RunAll();
        Actor.NotifyAllSubscribers();
        scheduler.RunPhase(UpdateScheduler.UpdatePhase.Animation);
        scheduler.RunPhase(UpdateScheduler.UpdatePhase.Render);
        scheduler.RunPhase(UpdateScheduler.UpdatePhase.Ui);

        int pendingCount;

        // The queue is drained in rounds because a running action can queue more actions. Those
        // run in a later round of the same frame, so an action that always re-queues keeps this
        // loop going.
        lock (pendingActions)
            pendingCount = pendingActions.Count;

        while (pendingCount > 0) {

            lock (pendingActions) {
                int neededCapacity = pendBehavior.Count +
                pendingActions.Count;

                // The slack of 10 cuts down on regrowth. For example, with an empty list of
                // capacity 4 and 7 pending actions, neededCapacity is 7 and the capacity becomes
                // 17.
                if (pendBehavior.Capacity < neededCapacity)
                    pendBehavior.Capacity = neededCapacity + 10;

                pendBehavior.AddRange(pendingActions);
                pendingActions.Clear();
            }

            // The actions run outside the lock, so other threads can keep calling QueueBehavior
            // while they execute.
            for (int order = 0; order < pendBehavior.Count; order++)
                pendBehavior[order]();

            pendBehavior.Clear();

            lock (pendingActions)
                pendingCount = pendingActions.Count;
        }

        scheduler.Flush();
    }

    public void QueueBehavior(DeferredAction action) {
        lock (pendingActions) {
            pendingActions.Add(action);
        }
    }

    /// <summary>
    /// This is public, so it can also be driven directly, without the worker loop. In that case the
    /// global counter does not advance.
    /// </summary>
    public void ProcessFrame() {
        frameCounter++;
        scheduleCollection.DispatchDue(frameCounter);

        InternalBehavior();

        // User-defined behavior

        if (userThreadList.Count > 0) {
            int i;
            // The Count check above runs without the lock and only skips the work when the list is
            // empty; the loop itself reads the list under the lock.
            lock (userThreadList) {
                for (i = 0; i < userThreadList.Count; i++) {
                    userThreadList[i].Set();
                }
            }
        }
    }

    /// <summary>
    /// Updates visibility for every indexed actor, and this overload never unregisters anything.
    /// </summary>
    public void QueueCull(CollisionShape shape) {
        AcquireLock();
        foreach (Actor actor in SphereIndex<Actor>.Items()) {
            actor.UpdateVisibility(shape);
        }
        ReleaseLock();
    }

    /// <summary>
    /// Gathers the actors inside the frustum, then walks them together with the shape's members. It
    /// updates visibility for both groups, then unregisters each one that is neither kept nor
    /// active.
    /// </summary>
    public void QueueCull(CollisionShape shape, ref BoundingFrustum frustum) {
        AcquireLock();
        currentViewFrustrum = frustum;
        visitCount = 0;
        currentVisitedShape = null;
        passCullableCount = 0;
        SphereIndex<Actor>.GetIntersections(
            ref frustum, passCullableIndex, ref passCullableCount);
        // Both index lists are sorted so that a single cursor i can merge them in linear time.
        Array.Sort(passCullableIndex, 0, passCullableCount);

        int childCount = 0;
        foreach (ushort index in shape.Indices) {
            childIndex[childCount++] = index;
        }
        Array.Sort(childIndex, 0, childCount);

        int i = 0;
        ushort searchIndex;

        // Process shape members no longer in view
        for (int j = 0; j < childCount; j++) {
            var memberIndex = childIndex[j];
            // The cursor only moves forward. For example, with in-view [2,5,9] and members
            // [3,5,7], member 3 stops at 5 and is handled as out of view, member 5 matches and is
            // skipped, and member 7 moves to 9 and is handled.
            while (i < passCullableCount) {
                if (passCullableIndex[i] < memberIndex)
                    i++;
                else
                    break;
            }
            if (i < passCullableCount) {
                if (passCullableIndex[i] == memberIndex)
                    continue;
            }

            var member = SphereIndex<Actor>.GetItem(memberIndex);
            member.UpdateVisibility(shape);

            // Kept actors and active actors only get their visibility updated; they are never
            // queued for removal.
            if (member.GetKeepRegistered())
                continue;

            if (member.GetActiveCount() == 0u)
            {
                // This branch records SpatialId, while the in-view branch below records the query
                // index itself.
                cullIndex[cullCount++] = member.SpatialId;
            }
        }

        // Process actors in view

        for (int j = 0; j < passCullableCount; j++) {
            // Actors in view are handled whether or not they belong to the shape.
            var visibleIndex = passCullableIndex[j];
            var visibleActor = SphereIndex<Actor>.GetItem(visibleIndex);
            visibleActor.UpdateVisibility(shape);

            if (!visibleActor.GetKeepRegistered() && visibleActor.GetActiveCount() == 0u)
            {
                cullIndex[cullCount++] = visibleIndex;
            }
        }

        // Unregistering waits until both passes are done, so the GetItem lookups above still
        // resolve. TryGetItem skips any entry that no longer resolves.
        for (int j = 0; j < cullCount; j++) {
            searchIndex = cullIndex[j];
            Actor actor;
            if (SphereIndex<Actor>.TryGetItem(searchIndex, out actor)) {
                actor.Unregister();
            }

        }
        cullCount = 0;

        ReleaseLock();
    }

    public ScheduleFactory GetComponentBucket(ActorGroup group) {
        // Creates the bucket the first time a group asks for it. The cast throws
        // InvalidCastException if the stored entry is not a ScheduleFactory.
        ScheduleFactory bucket = (ScheduleFactory)scheduleCollection.GetQueues((uint)group);
        if (bucket == null) {
            bucket = new ScheduleFactory();
            scheduleCollection.AddQueues((uint)group, bucket);
        }
        return bucket;
    }

    public AgentActionSchedule ScheduleTask(ActorGroup group, Id<AgentActionSchedule> id,
        SceneNode node, object state) {
        // The group's bucket is created on demand, and the new schedule is bound to it together
        // with the node and state.
        ScheduleFactory bucket = GetComponentBucket(group);
        return new AgentActionSchedule(id, bucket, node, state);
    }

    /// <summary>
    /// Clears every actor's keep flag and unregisters each one whose active count is zero, then
    /// raises ActorRemoved for all of them.
    /// </summary>
    public void Reset() {
        ResetActors();
    }

}

}
