/*
 * Base for nodes that keep a set of child visual items and register each child's current visual in
 * the parent's tracking set. AddChild subscribes AttachChild to the child's visual-changed
 * notification, so a later visual swap untracks the old visual and tracks the new one. RemoveChild
 * and ClearChildren undo this through DetachChild. subscriberCount counts children whose visual
 * has been counted, and when it drops to zero the child set is discarded. Subclasses supply Parent
 * and react through the abstract hooks, and transform updates go out through StateChanged.
 */
using System.Runtime.CompilerServices;
using Geometry;
using Microsoft.Xna.Framework;

namespace App.Beams
{
    public abstract class SceneNode
    {
        /// <summary>
        /// Backing delegate for StateChanged. Its add and remove accessors lock on this instance.
        /// </summary>
        private TransformUpdateHandler mc_stateChanged;

        #region Node Variables
        protected OwnerNode owner;
        protected bool isActive;
        protected ItemSet<IVisualItem> children;
        /// <summary>
        /// Goes up in AttachChild when a visual appears where none was, and down in DetachChild
        /// when the leaving child still has a visual.
        /// </summary>
        protected int subscriberCount;
        protected AffineTransform state;
        private readonly VisualChangedHandler mc_visualChangedHandler;
        protected readonly OwnerChangedHandler onOwnerChanged;
        #endregion

        protected abstract ITransformSource Parent { get; }

        /// <summary>The drawn node this node stands for.</summary>
        public OwnerNode Owner { get { return owner; } set { owner = value; } }

        /// <summary>
        /// Reads through owner, so Owner must be set before this is used.
        /// </summary>
        public Matrix WorldTransform { get { return owner.Transform; } }

        protected abstract void OnActivated();

        protected abstract void OnOwnerChanged();

        protected abstract void OnCountChanged();

        protected abstract void OnChildrenChanged();

        public SceneNode()
        {
            // The handlers are made once and kept, so DetachChild removes the same handler that
            // AddChild registered.
            mc_visualChangedHandler = new VisualChangedHandler(AttachChild);
            onOwnerChanged = new OwnerChangedHandler(HandleOwnerChanged);
        }

        #region StateChanged Properties

        public event TransformUpdateHandler StateChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                mc_stateChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                mc_stateChanged -= value;
            }
        }

        /// <summary>
        /// The transform is passed by reference, so handlers see the caller's value and may change
        /// it. With no subscribers the call does nothing.
        /// </summary>
        protected void RaiseStateChanged(ref AffineTransform transform)
        {
            if (mc_stateChanged == null)
            {
                return;
            }
            else
            {
                mc_stateChanged(ref transform);
            }
        }

        protected bool HasStateChangedListeners
        {
            get
            {
                return mc_stateChanged != null;
            }
        }

        public AffineTransform State
        {
            get
            {
                return state;
            }
        }

        #endregion

        #region Activation

        /// <summary>
        /// Repeated calls have no effect until Deactivate runs. Activation tracks each child's
        /// current visual but leaves subscriberCount unchanged.
        /// </summary>
        protected void Activate()
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            if (Parent != null)
            {
                UiDispatchedSet lSet = Parent.Transform;
                if (lSet != null && children != null)
                {
                    foreach (IVisualItem lChild in children)
                    {
                        if (lChild.CurrentVisual != null)
                        {
                            lSet.Track(lChild.CurrentVisual);
                        }
                    }
                }
            }
        }

        protected void Deactivate()
        {
            if (!isActive)
            {
                return;
            }
            isActive = false;
            if (Parent != null && children != null)
            {
                UiDispatchedSet lSet = Parent.Transform;
                if (lSet != null)
                {
                    foreach (IVisualItem lChild in children)
                    {
                        if (lChild.CurrentVisual != null)
                        {
                            lSet.Untrack(lChild.CurrentVisual);
                        }
                    }
                }
            }
        }

        #endregion

        #region Child Adding/Removing

        /// <summary>
        /// The set is created lazily on the first add. Later adds check for a duplicate with
        /// Guard.Forbid. OnActivated runs on every add while subscriberCount is still zero, before
        /// this child's visual is counted.
        /// </summary>
        public void AddChild(IVisualItem value)
        {
            if (children == null)
            {
                children = new ItemSet<IVisualItem>();
            }
            else
            {
                Guard.Forbid(children.Contains(value));
            }
            children.Add(value);
            if (subscriberCount == 0)
            {
                OnActivated();
            }
            value.AddVisualChangedHandler(mc_visualChangedHandler);
            value.AddChangeListener(this);
            // Passing a null old visual makes AttachChild count this child if it already has a
            // visual, and track that visual.
            AttachChild(value, value.CurrentVisual, null, false);
        }

        /// <summary>
        /// DetachChild may set children to null when the count reaches zero, so a later RemoveChild
        /// would fail on the null set.
        /// </summary>
        public void RemoveChild(IVisualItem value)
        {
            Guard.Require(children.Contains(value));
            children.Remove(value);
            DetachChild(value);
            OnChildrenChanged();
        }

        public void ClearChildren()
        {
            if (children != null)
            {
                if (children.Count > 0)
                {
                    foreach (IVisualItem lChild in children)
                    {
                        DetachChild(lChild);
                    }
                }
                // Detaching every child leaves children null only if subscriberCount reached zero,
                // and Guard.ThrowIfNotNull checks that outcome.
                Guard.ThrowIfNotNull(children);
                OnChildrenChanged();
            }
        }

        /// <summary>
        /// For a visual change from A to B, A is untracked, the count stays the same,
        /// OnCountChanged runs and B is tracked. For a change from null to A, the count goes up by
        /// one. When removed is true, the old visual is untracked and the child is removed.
        /// </summary>
        protected void AttachChild(IVisualItem child, InputState newVisual, InputState oldVisual, bool removed)
        {
            UiDispatchedSet lSet = Parent == null ? null : Parent.Transform;
            if (oldVisual != null && lSet != null)
            {
                lSet.Untrack(oldVisual);
            }
            if (removed)
            {
                RemoveChild(child);
                return;
            }
            if (newVisual != null)
            {
                Guard.Forbid(removed);
                if (oldVisual == null) subscriberCount++;
                OnCountChanged();
                if (lSet != null)
                {
                    lSet.Track(newVisual);
                }
            }
        }

        private void DetachChild(IVisualItem child)
        {
            child.RemoveVisualChangedHandler(mc_visualChangedHandler);
            child.RemoveChangeListener(this);
            if (Parent != null)
            {
                InputState lVisual = child.CurrentVisual;
                if (lVisual != null)
                {
                    Parent.Transform.Untrack(lVisual);
                }
            }
            // The count goes down only for children that hold a visual, which matches the
            // increment in AttachChild. At zero the whole child set is dropped.
            if (child.CurrentVisual != null) subscriberCount -= 1;
            if (subscriberCount == 0)
            {
                children = null;
            }
        }

        #endregion

        /// <summary>
        /// Bound through onOwnerChanged, this forwards to OnOwnerChanged only when a Parent exists.
        /// </summary>
        protected void HandleOwnerChanged(OwnerNode node)
        {
            if (Parent != null)
            {
                OnOwnerChanged();
            }
        }
    }
}
