/*
 * Keeps a scene graph in step with an orbit camera and a render worker, and queues each frame's
 * render work. The constructor sizes the camera viewport, builds the settings, command map and
 * scene proxy, and forwards the proxy's rendered and processed item callbacks to this view's
 * subscribers. A worker must be supplied through SetRenderWorker before Start, because Start
 * attaches the node add and remove handlers and the current frustum only when one is present. The
 * node handlers add to lock-guarded sets, and Load drains those sets each frame, flushes the graph
 * and advances the frame stamp.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Geometry;
using Microsoft.Xna.Framework;

namespace App.Beams
{
    public class SceneView3D : IDisposable
    {
        #region Class Variables

        readonly RenderSettings renderer;
        Scheduler renderWorker;
        bool threadExitRequest;

        readonly CommandMap services;
        protected SceneProxy Graph;
        ItemCallback itemRendered;
        ItemCallback itemProcessed;
        /// <summary>
        /// Kept as one instance so nodeAdded subscribes a single handler; a new delegate with the
        /// same target and method also compares equal, which is how nodeRemoved unsubscribes it.
        /// </summary>
        readonly ItemCallback nodeChangedCallback;

        bool isInitialized;
        InputMapper gameLoop = new InputMapper();
        public AutoResetEvent FrameReady = new AutoResetEvent(false);
        /// <summary>
        /// Registered with the render worker in attachRenderWorker and withdrawn in
        /// detachRenderWorker.
        /// </summary>
        AutoResetEvent unloadingSignal = new AutoResetEvent(false);

        readonly ItemSet<RenderItem> backgroundDrawables = new ItemSet<RenderItem>();
        /// <summary>
        /// Receives removed and changed nodes from the worker's handlers; every access is locked
        /// because drainQueues empties it while those handlers may be adding.
        /// </summary>
        readonly ItemSet<RenderItem> shadowDrawables = new ItemSet<RenderItem>();
        readonly ItemSet<RenderItem> visibleDrawables = new ItemSet<RenderItem>();
        /// <summary>
        /// Scratch list touched only inside drainQueues, so it is not locked; it is cleared after
        /// each pass, leaving it empty for the next phase and the next frame.
        /// </summary>
        readonly ItemSet<RenderItem> overlayDrawables = new ItemSet<RenderItem>();
    #endregion Class Variables

    #region Entry Point
    public SceneView3D(OrbitCamera camera, IEffect size)
    {
        nodeChangedCallback = new ItemCallback(nodeChanged);

        PerspectiveCamera view = camera.View;
        BoundsRect viewport = default(BoundsRect);
        viewport.X = 0f;
        viewport.Y = 0f;
        viewport.Width = size.Width;
        viewport.Height = size.Height;
        view.Viewport = viewport;

        renderer = new RenderSettings(this);
        services = new CommandMap(camera);

        Graph = new SceneProxy(services);
        // The proxy's callbacks go through onItemRendered and onItemProcessed, so subscribers
        // added to this view later still receive them.
        Graph.AddItemRenderedHandler(new ItemCallback(onItemRendered));
        Graph.AddItemProcessedHandler(new ItemCallback(onItemProcessed));
    }
    #endregion Entry Point

    #region Camera & Projection Functions

    public bool IsRendering { get { return renderer.GetCursorHidden(); } }
    public RenderSettings Renderer { get { return renderer; } }
    public Scheduler GetRenderWorker() { return renderWorker; }
    public void SetRenderWorker(Scheduler worker) { renderWorker = worker; }
    public Tick GetFrameStamp() { return Graph.FrameStamp; }
    public void SetFrameStamp(Tick stamp) { Graph.FrameStamp = stamp; }
    public CommandMap Services { get { return services; } }
    public ISceneGraph SceneGraph { get { return Graph; } }

    /// <summary>
    /// Synchronized locks on this instance, so concurrent add and remove calls cannot lose each
    /// other's combined delegate.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    public void AddItemRendered(ItemCallback handler) { itemRendered = (ItemCallback)Delegate.Combine(itemRendered, handler); }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    public void RemoveItemRendered(ItemCallback handler) { itemRendered = (ItemCallback)Delegate.Remove(itemRendered, handler); }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    public void AddItemProcessed(ItemCallback handler) { itemProcessed = (ItemCallback)Delegate.Combine(itemProcessed, handler); }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    public void RemoveItemProcessed(ItemCallback handler) { itemProcessed = (ItemCallback)Delegate.Remove(itemProcessed, handler); }
#endregion Camera & Projection Functions

#region Backgroun Worker Thread

    /// <summary>
    /// The null test covers having no subscribers, since removing the last handler with
    /// Delegate.Remove leaves the field null.
    /// </summary>
    private void onItemProcessed(RenderItem c) { if (itemProcessed != null) { itemProcessed(c); } }

    private void onItemRendered(RenderItem c) { if (itemRendered != null) { itemRendered(c); } }

    public void Start()
    {
        // A second Start while running does nothing, so the camera handler is not subscribed
        // twice.
        if (this.isInitialized) { return; }

        // Does nothing when no worker is set yet; a worker set after Start gets no node handlers
        // or initial frustum until the view is stopped and started again.
        attachRenderWorker();
        threadExitRequest = false;
        renderer.GetRenderInterval();
        this.isInitialized = true;
        services.Host.Changed += new ControllerCallback(cameraChanged);
    }

    private static void trace(string message) { Trace.WriteLine(message); }

    /// <summary>
    /// True only while Shutdown runs, because Shutdown sets threadExitRequest before clearing
    /// isInitialized, and Start resets threadExitRequest.
    /// </summary>
    public bool IsStopping { get { return isInitialized && threadExitRequest; } }

    public void Shutdown()
    {
        // Guarded by threadExitRequest rather than isInitialized, so a repeated Shutdown does
        // nothing until Start clears the flag.
        if (threadExitRequest) { return; }
        trace("SceneView3D.Shutdown: Initiating thread shutdown.");
        threadExitRequest = true;

        gameLoop.Shutdown();
        detachRenderWorker();
        this.isInitialized = false;

        // A new delegate with the same target and method equals the one added in Start, so this
        // removes that subscription.
        services.Host.Changed -= new ControllerCallback(cameraChanged);
        trace("SceneView3D.Shutdown: Thread shutdown completed.");
    }

    public void Dispose()
    {
        Shutdown();
        FrameReady.Close();
        unloadingSignal.Close();
        gameLoop.Shutdown();
        GC.SuppressFinalize(this);
    }
    #endregion End Background Thread

    #region Private Functions

    /// <summary>
    /// The worker stamp is refreshed on every camera change even without a worker; with one, the
    /// moved camera's frustum is passed to the worker's Update together with the graph.
    /// </summary>
    private void cameraChanged(OrbitCamera camera)
    {
        Graph.WorkerStamp = Scheduler.GetLatestStamp();
        if (renderWorker == null) { return; }
        BoundingFrustum frustum;
        services.Host.View.GetFrustum(out frustum);
        renderWorker.Update(Graph, ref frustum);
    }

    private void attachRenderWorker()
    {
        if (renderWorker == null) { return; }
        renderWorker.AddSignal(unloadingSignal);
        renderWorker.AddNodeAddedHandler(new OwnerChangedHandler(nodeAdded));
        renderWorker.AddNodeRemovedHandler(new OwnerChangedHandler(nodeRemoved));
        BoundingFrustum frustum;
        services.Host.View.GetFrustum(out frustum);
        renderWorker.Update(Graph, ref frustum);
    }

    private void detachRenderWorker()
    {
        if (renderWorker == null) { return; }
        renderWorker.RemoveSignal(unloadingSignal);
        renderWorker.RemoveNodeAddedHandler(new OwnerChangedHandler(nodeAdded));
        renderWorker.RemoveNodeRemovedHandler(new OwnerChangedHandler(nodeRemoved));
    }

    private void nodeAdded(OwnerNode node)
    {
        node.AddChangedHandler(nodeChangedCallback);
    }

    private void nodeRemoved(OwnerNode node)
    {
        // Only nodes still in the graph are queued for one last render-data pass; the cast throws
        // if the node is not a RenderItem.
        if (Graph.Contains((RenderItem)node))
        {
            lock (shadowDrawables) { shadowDrawables.Add((RenderItem)node); }
        }
        node.RemoveChangedHandler(new ItemCallback(nodeChanged));
    }

    private void nodeChanged(RenderItem item)
    {
        lock (shadowDrawables) { shadowDrawables.Add(item); }
    }

    private void drainQueues()
    {
        // Phase one queues background items with the graph hidden, then restores whatever
        // visibility it had before.
        bool wasVisible = Graph.IsVisible;
        Graph.SetVisible(false);
        Graph.WorkerStamp = Scheduler.GetLatestStamp();

        lock (backgroundDrawables)
        {
            if (backgroundDrawables.Count > 0)
            {
                foreach (RenderItem d in backgroundDrawables) { d.QueueRenderData(Graph); }
                backgroundDrawables.Clear();
            }
        }
        Graph.SetVisible(wasVisible);

        // Phase two copies changed and removed items out under the lock and queues them outside
        // it, so the handlers are blocked only during the copy.
        lock (shadowDrawables)
        {
            if (shadowDrawables.Count > 0)
            {
                overlayDrawables.AddRange(shadowDrawables);
                shadowDrawables.Clear();
            }
        }
        if (overlayDrawables.Count > 0)
        {
            foreach (RenderItem d in overlayDrawables) { d.QueueRenderData(Graph); }
            overlayDrawables.Clear();
        }

        // Phase three reuses the emptied scratch list to refresh visible items, again working
        // outside the lock.
        lock (visibleDrawables)
        {
            if (visibleDrawables.Count > 0)
            {
                overlayDrawables.AddRange(visibleDrawables);
                visibleDrawables.Clear();
            }
        }
        if (overlayDrawables.Count > 0)
        {
            foreach (RenderItem d in overlayDrawables) { d.Refresh(); }
            overlayDrawables.Clear();
        }
    }

    public bool IsRunning() { return isInitialized; }
    public void SetRunning(bool running) { applyRunning(running); }

    /// <summary>
    /// When stopping, the flag is cleared before Shutdown, which still runs because it checks
    /// threadExitRequest instead.
    /// </summary>
    private void applyRunning(bool running)
    {
        if (running)
        {
            if (isInitialized) { return; }
            Start();
            isInitialized = true;
            return;
        }
        if (!isInitialized) { return; }
        isInitialized = false;
        Shutdown();
    }

    public void RenderFrame()
    {
        if (renderWorker == null) { return; }
        // Passes the worker's own stamp and the scheduler's latest stamp, then records the latest
        // one as the graph's worker stamp.
        renderer.UpdatePoints(renderWorker.GetStamp(), Scheduler.GetLatestStamp());
        Graph.WorkerStamp = Scheduler.GetLatestStamp();
    }

    public bool IsEnabled { get { return true; } }

    /// <summary>
    /// Per-frame order: refresh the stamps, invalidate the services, and drain the queues before
    /// Flush so the queued render data is included. Then advance the frame stamp by one tick and
    /// end the frame on OwnerNode. Without a worker, the whole step is skipped.
    /// </summary>
    protected void Load()
    {
        if (renderWorker == null) { return; }

        RenderFrame();
        services.Invalidate();
        drainQueues();
        Graph.Flush();
        Graph.FrameStamp = Graph.FrameStamp + TickInterval.One;
        SetFrameStamp(Graph.FrameStamp);
        OwnerNode.EndFrame();
    }

    public Vector2 ProjectToScreen(Vector3 target) { return services.Host.View.ProjectToScreen(target); }
    /// <summary>
    /// Projects only the node's world translation, so its rotation and scale play no part.
    /// </summary>
    public Vector2 ProjectNodeToScreen(OwnerNode node) { return services.Host.View.ProjectToScreen(node.Transform.Translation); }
    #endregion Private Functions
    }
}
