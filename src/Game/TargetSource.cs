/*
 * Base for objects that supply targets to an ItemSequence owner and announce their lifecycle
 * through four handler chains: changed, activated, deactivated and triggered. Registering a
 * handler is synchronized on the instance, while raising an event reads the current chain and
 * calls it. Activate runs the subclass hook first and then the activated handlers; a subclass
 * calls RaiseTriggered, which fires deactivated and then triggered and uses up one repeat. The
 * target queries return nothing unless a subclass overrides them.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Geometry;

namespace Game
{
    public abstract class TargetSource
    {
        ItemSequence owner;

        OrderHandler changedHandler;

        OrderHandler activatedHandler;

        OrderHandler deactivatedHandler;

        OrderHandler triggeredHandler;

        /// <summary>
        /// Remaining repeats; int.MaxValue marks infinite and is never decremented.
        /// </summary>
        public int RepeatCount;

        protected abstract void OnActivate();

        internal void SetOwner(ItemSequence sequence)
        {
            // Allows one attach and one detach: setting a sequence requires no current owner, and
            // clearing requires one.
            Guard.Require(sequence != null ? owner == null : owner != null);
            owner = sequence;
        }

        public ItemSequence Owner()
        {
            return owner;
        }

        /// <summary>
        /// Returns the binding that owns the sequence, so an owner must already be set.
        /// </summary>
        public Binding Unit()
        {
            return owner.Owner();
        }

        public virtual void CollectTargets(ICollection<Binding> targets)
        {

        }

        public virtual Binding FirstTarget()
        {
            return null;
        }

        public virtual Binding NearestTarget()
        {
            return null;
        }

        /// <summary>
        /// Synchronized locks the instance, so concurrent add and remove calls don't lose handlers.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddChanged(OrderHandler handler)
        {
            changedHandler += handler;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveChanged(OrderHandler handler)
        {
            changedHandler -= handler;
        }

        internal virtual void RaiseChanged()
        {
            if (changedHandler == null)
            {
                return;
            }
            changedHandler(this);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddActivated(OrderHandler handler)
        {
            activatedHandler += handler;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveActivated(OrderHandler handler)
        {
            activatedHandler -= handler;
        }

        /// <summary>
        /// The hook runs before the handlers, so anything OnActivate raises, such as the trigger,
        /// reaches its listeners before the activated handlers run.
        /// </summary>
        public void Activate()
        {
            OnActivate();
            if (activatedHandler == null)
            {
                return;
            }
            activatedHandler(this);
        }

        internal virtual void OnRefreshed()
        {

        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddDeactivated(OrderHandler handler)
        {
            deactivatedHandler += handler;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveDeactivated(OrderHandler handler)
        {
            deactivatedHandler -= handler;
        }

        internal void RaiseDeactivated()
        {
            if (deactivatedHandler == null)
            {
                return;
            }
            deactivatedHandler(this);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddTriggered(OrderHandler handler)
        {
            triggeredHandler += handler;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveTriggered(OrderHandler handler)
        {
            triggeredHandler -= handler;
        }

        /// <summary>
        /// Example: RepeatCount 2 drops to 1 and then 0 over two triggers, after which HasRemaining
        /// is false; a count of 0 stays 0.
        /// </summary>
        protected void RaiseTriggered()
        {
            RaiseDeactivated();
            if (triggeredHandler != null)
            {
                triggeredHandler(this);
            }
            if (RepeatCount > 0)
            {
                if (RepeatCount != int.MaxValue)
                {
                    RepeatCount--;
                }
            }
        }

        public bool IsInfinite()
        {
            return RepeatCount == int.MaxValue;
        }

        /// <summary>
        /// Passing false sets 0 rather than restoring an earlier finite count.
        /// </summary>
        public void IsInfinite(bool infinite)
        {
            RepeatCount = infinite ? int.MaxValue : 0;
        }

        /// <summary>
        /// True for infinite as well as for any positive count.
        /// </summary>
        public bool HasRemaining()
        {
            return RepeatCount > 0;
        }
    }
}
