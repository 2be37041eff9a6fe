/*
 * Keeps a tree of actors, each with a local transform, a bounding sphere, and an optional mesh and
 * physical bodies, and links them to a shared sphere index and to collision shapes. Changing a
 * local transform does not update world data at once. UpdateBounds queues CalculateAndSetValues on
 * the nearest registered actor, in SphereIndex's pending queue, keyed by its parent count.
 * MatrixCalc then pushes world matrices, sphere centres and total offsets down through the
 * children. UpdateVisibility, whose handler Attach registers with the shape, tests the cached
 * sphere against the shape and attaches or removes the actor. A static set of actors that have
 * subscribers lets NotifyAllSubscribers run their callbacks and refresh their meshes under one
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;

namespace Geometry
{
    public sealed class Actor : IPhysicalBody
    {
        /// <summary>
        /// Created once per instance; ToString prints it after the "Actor_" prefix.
        /// </summary>
        public readonly Id<Actor> Id = Id<Actor>.Create();

        /// <summary>
        /// The transform of the actor relative to its parent.
        /// </summary>
        public Matrix LocalTransform;

        /// <summary>
        /// The transform of the actor in the world.
        /// </summary>
        public Matrix WorldTransform = Matrix.Identity;

        /// <summary>
        /// Applied before WorldTransform in UpdateMesh, and only while HasOffset is true.
        /// </summary>
        private Matrix offsetTransform;
        public bool HasOffset;
        private bool transformDirty;
        private bool boundsDirty;
        /// <summary>
        /// totalOffset is recomputed only in MatrixCalc, as the parent's total plus localOffset, so
        /// a new localOffset has no effect until the next transform update.
        /// </summary>
        private float localOffset;
        private float totalOffset;
        /// <summary>
        /// Starts with a tiny nonzero radius until a mesh supplies its scale; its centre follows
        /// the translation row of the transform, and this is the sphere handed to SphereIndex.
        /// </summary>
        private BoundingSphere worldSphere = new BoundingSphere(new Vector3(0f, 0f, 0f), 0.001f);
        /// <summary>
        /// cachedSphere is replaced only when worldSphere moves outside the tolerance in
        /// ComputeWorldSphere, and boundsSettled is false exactly after such a replacement until
        /// RaiseBoundsChanged reports it.
        /// </summary>
        private BoundingSphere cachedSphere;
        private bool boundsSettled;
        private bool isVisible;
        private Actor parent;
        private List<Actor> children;
        private List<IPhysicalBody> bodies;
        private BoundedNode mesh;
        private ActorVisibilityHandler stateChanged;
        private ActorCallback boundsChanged;
        private ProducerCallback producerChanged;
        private readonly ConsumerCallback visibilityHandler;
        private BoundsFactory meshFactory;
        /// <summary>
        /// ushort.MaxValue means the actor is not in the sphere index; Register requires it and
        /// Unregister restores it.
        /// </summary>
        public ushort SpatialId = ushort.MaxValue;
        /// <summary>
        /// updatePending stops a second enqueue, and updateDepth and updateCallback are kept so
        /// Unregister can remove the exact queued entry.
        /// </summary>
        private bool updatePending;
        private int updateDepth;
        private DeferredActionQueue.Callback updateCallback;
        private Tick lastTick = default(Tick);
        private bool isActive;
        private List<Action<Actor>> subscribers;
        /// <summary>
        /// Goes up by one on each Attach that finds the actor inactive and down by one on each
        /// Remove.
        /// </summary>
        public uint ActiveCount;
        private bool keepRegistered;

        public static readonly Id<ActionMarker> SharedIds = Id<ActionMarker>.Create();
        /// <summary>
        /// Holds every actor with at least one subscriber and doubles as the lock for all
        /// subscriber lists.
        /// </summary>
        private static ItemSet<Actor> subscribedActors = new ItemSet<Actor>();

        public Actor(Matrix transform)
        {
            // Each constructor builds this delegate once, so Attach always registers the same
            // instance with a shape.
            visibilityHandler = new ConsumerCallback(UpdateVisibility);
            LocalTransform = transform;
        }

        public Actor(Matrix transform, BoundedNode mesh)
        {
            visibilityHandler = new ConsumerCallback(UpdateVisibility);
            this.mesh = mesh;
            LocalTransform = transform;
            // Sets the radius from the mesh scale and seeds cachedSphere; factory-based
            // constructors defer this until the mesh is built.
            RefreshRadius();
        }

        public Actor(BoundedNode mesh)
        {
            visibilityHandler = new ConsumerCallback(UpdateVisibility);
            this.mesh = mesh;
            LocalTransform = Matrix.Identity;
            RefreshRadius();
        }

        public Actor(ref Matrix transform, BoundsFactory meshFactory)
        {
            visibilityHandler = new ConsumerCallback(UpdateVisibility);
            LocalTransform = transform;
            this.meshFactory = meshFactory;
        }

        public Actor(BoundsFactory meshFactory)
        {
            visibilityHandler = new ConsumerCallback(UpdateVisibility);
            LocalTransform = Matrix.Identity;
            this.meshFactory = meshFactory;
        }

        public override string ToString()
        {
            return "Actor_" + Id.ToString();
        }

        #region Parenting

        /// <summary>
        /// This actor's parent, or null if it is a root.
        /// </summary>
        public Actor GetParent()
        {
            return parent;
        }

        public void SetParent(Actor value)
        {
            parent = value;
        }

        public Actor GetRoot()
        {
            Actor result = this;
            // Walks up until an actor with no parent is found, so a root returns itself.
            while (result.GetParent() != null)
            {
                result = result.GetParent();
            }
            return result;
        }

        #endregion
        #region Position and Rotation

        /// <summary>
        /// Replaces the local transform and schedules the world transform update.
        /// </summary>
        public void SetLocalTransform(ref Matrix transform)
        {
            LocalTransform = transform;
            transformDirty = false;
            boundsDirty = false;
            // M41..M43 is the translation row in the XNA row-vector layout; the centre equals the
            // world position only for a root, since WorldTransform is recomputed later by the
            // queued MatrixCalc.
            worldSphere.Center.X = transform.M41;
            worldSphere.Center.Y = transform.M42;
            worldSphere.Center.Z = transform.M43;

            UpdateBounds();
        }

        /// <summary>
        /// Writes the rotation and translation in the horizontal plane into the
        /// local transform.
        /// </summary>
        public void ApplyMatrixPatch(ref AffineTransform patch)
        {
            // Maps a 2D affine transform onto the XZ plane, leaving the Y row and column alone;
            // for example, patch M31 = 5 and M32 = 3 give a translation of (5, old Y, 3).
            LocalTransform.M11 = patch.M11;
            LocalTransform.M13 = patch.M12;
            LocalTransform.M31 = patch.M21;
            LocalTransform.M33 = patch.M22;
            LocalTransform.M41 = patch.M31;
            LocalTransform.M43 = patch.M32;
            worldSphere.Center.X = patch.M31;
            worldSphere.Center.Z = patch.M32;
            transformDirty = false;
            boundsDirty = false;
            UpdateBounds();
        }

        public float GetLocalOffset()
        {
            return localOffset;
        }

        public void SetLocalOffset(float value)
        {
            localOffset = value;
        }

        /// <summary>
        /// The local offset of this actor added to those of all its parents.
        /// </summary>
        public float GetTotalOffset()
        {
            return totalOffset;
        }

        public BoundingSphere GetBounds()
        {
            return worldSphere;
        }

        public BoundingSphere GetCachedBounds()
        {
            return cachedSphere;
        }

        public BoundedNode GetMesh()
        {
            // Built lazily once; if the factory returns null, the next call tries again.
            if (mesh == null && meshFactory != null)
            {
                mesh = meshFactory();
                RefreshRadius();
            }
            return mesh;
        }

        #endregion
        #region Events

        /// <summary>
        /// Synchronized locks this instance for the duration of the add or remove.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddStateChanged(ActorVisibilityHandler handler)
        {
            stateChanged += handler;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveStateChanged(ActorVisibilityHandler handler)
        {
            stateChanged -= handler;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddBoundsChanged(ActorCallback handler)
        {
            boundsChanged += handler;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveBoundsChanged(ActorCallback handler)
        {
            boundsChanged -= handler;
        }

        public void AddProducerChanged(ProducerCallback handler)
        {
            producerChanged += handler;
        }

        public void RemoveProducerChanged(ProducerCallback handler)
        {
            producerChanged -= handler;
        }

        #endregion
        #region Hierarchy

        /// <summary>
        /// Removes this actor from its parent.
        /// </summary>
        public void Detach()
        {
            // Delegates to the parent's Detach(Actor), which clears the back-link and the parent's
            // list entry.
            GetParent().Detach(this);
        }

        public void AddChild(Actor child)
        {
            if (children == null)
            {
                children = new List<Actor>();
            }
            children.Add(child);
            // Sets the back-link that CountParents, UpdateBounds and CalculateAndSetValues follow;
            // adding a child does not queue a transform update.
            child.SetParent(this);
        }

        public void Detach(Actor child)
        {
            child.SetParent(null);
            children.Remove(child);
            // The list is set back to null when empty, so a null check on children means "has no
            // children".
            if (children.Count == 0)
            {
                children = null;
            }
            child.SetParent(null);
        }

        public void AddChild(IPhysicalBody body)
        {
            if (bodies == null)
            {
                bodies = new List<IPhysicalBody>();
            }
            bodies.Add(body);
            RefreshRadius();
        }

        public void Detach(IPhysicalBody body)
        {
            bodies.Remove(body);
            // Dropped when empty for the same reason, since UpdateVisibility, Attach and Remove
            // test bodies for null.
            if (bodies.Count == 0)
            {
                bodies = null;
            }
            RefreshRadius();
        }

        /// <summary>
        /// Takes the bounding radius from the mesh, if there is one.
        /// </summary>
        private void RefreshRadius()
        {
            if (mesh != null)
            {
                // The mesh scale becomes the radius, and ComputeWorldSphere then decides whether
                // the change is large enough to refresh cachedSphere.
                worldSphere.Radius = mesh.GetScale();
                ComputeWorldSphere();
            }
        }

        #endregion
        #region Spatial index

        public void Register()
        {
            // The actor must not already be registered; Insert returns its index slot, and
            // UpdateBounds then queues a first MatrixCalc now that SpatialId is set.
            Guard.Require(SpatialId == ushort.MaxValue);
            SpatialId = SphereIndex<Actor>.Insert(this, ref worldSphere);
            UpdateBounds();
        }

        public void Unregister()
        {
            // Holds the index lock while removing the queued entry with the same depth and
            // callback used to enqueue it, so no update runs for an actor that has left the index.
            lock (SphereIndex<Actor>.SyncRoot)
            {
                if (SpatialId != ushort.MaxValue)
                {
                    if (updatePending)
                    {
                        SphereIndex<Actor>.PendingUpdates.Remove(updateDepth, updateCallback);
                        updatePending = false;
                    }
                    SphereIndex<Actor>.Remove(SpatialId);
                    SpatialId = ushort.MaxValue;
                }
            }
        }

        public void UpdateSpatialBounds()
        {
            // Pushes the current sphere as it stands, without recomputing any transform.
            SphereIndex<Actor>.Update(SpatialId, ref worldSphere);
        }

        /// <summary>
        /// Queues a transform update for the nearest registered actor, this one
        /// or one of its parents.
        /// </summary>
        private void UpdateBounds()
        {
            // Already queued; the pending MatrixCalc reads LocalTransform when it runs, so it
            // picks up this change as well.
            if (updatePending)
            {
                return;
            }

            if (SpatialId != ushort.MaxValue)
            {
                // The callback is created once and reused, so Unregister can pass the same
                // instance to Remove.
                if (updateCallback == null)
                {
                    updateCallback = new DeferredActionQueue.Callback(CalculateAndSetValues);
                }
                // Depth is the number of parents, given as the queue key; for example, a child of
                // a root gets depth 1.
                updateDepth = CountParents();
                SphereIndex<Actor>.PendingUpdates.Enqueue(updateDepth, updateCallback);
                updatePending = true;
                return;
            }

            // An unregistered actor forwards the request upward; with A registered, B unregistered
            // and C a child of B, a change to C queues A at depth 0, and A's MatrixCalc then
            // forces B and C.
            if (GetParent() != null)
            {
                GetParent().UpdateBounds();
            }
        }

        /// <summary>
        /// Counts the parents of the node, used to order the queued updates.
        /// </summary>
        private int CountParents()
        {
            int result = 0;
            for (Actor current = GetParent(); current != null; current = current.GetParent())
            {
                ++result;
            }
            return result;
        }

        /// <summary>
        /// Runs the queued transform update.
        /// </summary>
        private void CalculateAndSetValues()
        {
            // Reads the parent's WorldTransform as it is when the queued update runs; force is
            // false, so nothing happens if updatePending was cleared meanwhile.
            if (GetParent() != null)
            {
                MatrixCalc(ref GetParent().WorldTransform, false);
                return;
            }

            Matrix parentMatrix = Matrix.Identity;
            MatrixCalc(ref parentMatrix, false);
        }

        private void ComputeWorldSphere()
        {
            // Compares against the cached sphere with the given tolerances; outside them,
            // cachedSphere takes the new sphere and boundsSettled stays false, so UpdateVisibility
            // retests and RaiseBoundsChanged fires.
            boundsSettled = PositionScale.IsApproximatelyEqual(ref worldSphere, ref cachedSphere, 0.01, 0.1);
            if (!boundsSettled)
            {
                cachedSphere = worldSphere;
            }
        }

        /// <summary>
        /// Computes the world transform from the parent's and passes it on to
        /// all children.
        /// </summary>
        /// <param name="parentMatrix">The world matrix of the parent actor,
        /// or Matrix.Identity if there is no parent.</param>
        /// <param name="force">Whether to update even when no update is pending.</param>
        private void MatrixCalc(ref Matrix parentMatrix, bool force)
        {
            // Children are called with force true because their own updatePending is usually false
            // when a parent recomputes.
            if (!updatePending && !force)
            {
                return;
            }

            updatePending = false;
            // Row-vector order applies the local transform first; a local translation of (1,0,0)
            // under a parent translation of (10,0,0) gives (11,0,0).
            Matrix world = LocalTransform * parentMatrix;
            transformDirty = false;
            WorldTransform = world;
            worldSphere.Center.X = WorldTransform.M41;
            worldSphere.Center.Y = WorldTransform.M42;
            worldSphere.Center.Z = WorldTransform.M43;
            ComputeWorldSphere();

            // The parent sets its totalOffset before recursing, so its value is current here; a
            // parent total of 2 and a localOffset of 0.5 give 2.5.
            if (parent != null)
            {
                totalOffset = parent.GetTotalOffset() + localOffset;
            }
            else
            {
                totalOffset = localOffset;
            }

            // Children are recomputed before this actor's index entry and producer event are
            // updated.
            if (children != null)
            {
                for (int i = 0; i < children.Count; i++)
                {
                    children[i].MatrixCalc(ref world, true);
                }
            }

            if (SpatialId != ushort.MaxValue)
            {
                SphereIndex<Actor>.Update(SpatialId, ref worldSphere);
            }

            if (producerChanged != null)
            {
                producerChanged(this);
            }
        }

        #endregion
        #region Physics

        /// <summary>
        /// Passes the world transform, with the offset if there is one, to the mesh.
        /// </summary>
        private void UpdateMesh()
        {
            Matrix transform;
            if (HasOffset)
            {
                // The offset is applied first, then the world transform.
                Matrix.Multiply(ref offsetTransform, ref WorldTransform, out transform);
            }
            else
            {
                transform = WorldTransform;
            }
            mesh.Update(ref transform);
        }

        /// <summary>
        /// Reports a change of the bounds once.
        /// </summary>
        public void RaiseBoundsChanged()
        {
            // Fires once per change detected by ComputeWorldSphere, because boundsSettled is set
            // right after raising.
            if (!boundsSettled && boundsChanged != null)
            {
                boundsChanged(this);
                boundsSettled = true;
            }
        }

        /// <summary>
        /// Checks the actor against the shape and attaches or removes it.
        /// </summary>
        public void UpdateVisibility(CollisionShape shape)
        {
            // If the actor became active while it had no mesh, Attach skipped the collidable, so a
            // freshly built mesh is attached here.
            if (mesh == null && meshFactory != null)
            {
                mesh = meshFactory();
                if (mesh != null)
                {
                    RefreshRadius();
                    if (isActive)
                    {
                        UpdateMesh();
                        shape.AttachCollidable(mesh, totalOffset);
                    }
                }
            }

            Tick tick = shape.GetSecondaryPoints;
            // Retests only when the bounds moved, the shape is disabled, or the shape's tick has
            // advanced past the last test; an infinite radius counts as always visible.
            if (!boundsSettled || !shape.IsEnabled || tick > lastTick)
            {
                if (double.IsInfinity(cachedSphere.Radius))
                {
                    isVisible = true;
                }
                else
                {
                    isVisible = shape.Intersects(ref cachedSphere);
                }
                lastTick = tick;
            }

            RaiseBoundsChanged();

            // Staying attached needs both keepRegistered and visibility, and only then does the
            // test recurse into children and bodies.
            if (GetKeepRegistered() && isVisible)
            {
                Attach(shape);
                if (children != null)
                {
                    for (int i = 0; i < children.Count; i++)
                    {
                        children[i].UpdateVisibility(shape);
                    }
                }
                if (bodies != null)
                {
                    for (int i = 0; i < bodies.Count; i++)
                    {
                        bodies[i].UpdateVisibility(shape);
                    }
                }
            }
            else
            {
                // Only an attached actor is removed, and an actor with keepRegistered stays in the
                // index even while invisible.
                if (ActiveCount > 0u)
                {
                    Remove(shape);
                }
                if (!keepRegistered)
                {
                    Unregister();
                }
            }
        }

        public bool GetIsActive()
        {
            return isActive;
        }

        public ushort GetSpatialId()
        {
            return SpatialId;
        }

        public void Attach(CollisionShape shape)
        {
            // Already active: only the mesh transform is refreshed, so repeated calls neither
            // re-add the handler nor change ActiveCount.
            if (isActive)
            {
                if (mesh != null)
                {
                    UpdateMesh();
                }
                return;
            }

            isActive = true;
            shape.AttachInfo(this);
            // The activation event is raised only when ActiveCount is still zero.
            if (ActiveCount == 0u && stateChanged != null)
            {
                stateChanged(this, shape, true);
            }
            shape.AddChangedHandler(visibilityHandler);
            if (mesh != null)
            {
                UpdateMesh();
                shape.AttachCollidable(mesh, totalOffset);
            }
            if (bodies != null)
            {
                for (int i = 0; i < bodies.Count; i++)
                {
                    bodies[i].Attach(shape);
                }
            }
            ActiveCount++;
        }

        public void Remove(CollisionShape shape)
        {
            // Clears the state and decrements without checking; UpdateVisibility calls it only
            // when ActiveCount is above zero.
            isActive = false;
            shape.DetachInfo(this);
            if (stateChanged != null)
            {
                stateChanged(this, shape, false);
            }
            // A new delegate over the same method and target compares equal to visibilityHandler
            // under .NET delegate equality, so it matches the handler added in Attach.
            shape.RemoveChangedHandler(new ConsumerCallback(UpdateVisibility));
            ActiveCount--;
            if (mesh != null)
            {
                shape.DetachCollidable(mesh);
            }
            if (bodies != null)
            {
                for (int i = 0; i < bodies.Count; i++)
                {
                    bodies[i].Remove(shape);
                }
            }
        }

        public uint GetActiveCount()
        {
            return ActiveCount;
        }

        public bool GetKeepRegistered()
        {
            return keepRegistered;
        }

        public void SetKeepRegistered(bool value)
        {
            keepRegistered = value;
        }

        internal bool IsInFrustum(ref BoundingFrustum frustum)
        {
            return true;
        }

        #endregion
        #region Subscribers

        public void AddSubscriber(Action<Actor> subscriber)
        {
            lock (subscribedActors)
            {
                // The first subscriber puts the actor into the static set, and RemoveSubscriber
                // takes it out again after the last one.
                if (subscribers == null)
                {
                    subscribers = new List<Action<Actor>>();
                    subscribedActors.Add(this);
                }
                subscribers.Add(subscriber);
            }
        }

        public void RemoveSubscriber(Action<Actor> subscriber)
        {
            lock (subscribedActors)
            {
                subscribers.Remove(subscriber);
                if (subscribers.Count == 0)
                {
                    subscribedActors.Remove(this);
                    subscribers = null;
                }
            }
        }

        /// <summary>
        /// Calls the subscribers of every actor that has any, then updates its mesh.
        /// </summary>
        public static void NotifyAllSubscribers()
        {
            lock (subscribedActors)
            {
                if (subscribedActors.Count > 0)
                {
                    // Both the actor set and each handler list are copied because handlers run
                    // under a reentrant lock and may add or remove subscribers on the same thread.
                    List<Actor> actors = new List<Actor>(subscribedActors);
                    for (int i = 0; i < actors.Count; i++)
                    {
                        Actor actor = actors[i];
                        // An earlier handler may have removed this actor's last subscriber,
                        // leaving its list null.
                        if (actor.subscribers == null)
                        {
                            continue;
                        }
                        List<Action<Actor>> handlers = new List<Action<Actor>>(actor.subscribers);
                        for (int j = 0; j < handlers.Count; j++)
                        {
                            handlers[j](actor);
                        }
                        if (actor.mesh != null)
                        {
                            // Runs after the handlers, so the mesh gets whatever WorldTransform
                            // they leave behind.
                            actor.UpdateMesh();
                        }
                    }
                }
            }
        }

        #endregion
    }
}
