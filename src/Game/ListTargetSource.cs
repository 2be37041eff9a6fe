/*
 * Serves targets for a sequence item from an ObservedTargetList that the subclass passes in, so
 * entries drop out on their own when released. Every read and the activation step lock on the list
 * object itself. Activation either fires the trigger when no targets remain or removes a leading
 * target that is no longer active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Geometry;

namespace Game
{
    public abstract class ListTargetSource : TargetSource
    {
        /// <summary>
        /// Shared with the subclass; it is also the monitor for every lock in this class.
        /// </summary>
        protected ObservedTargetList targetList;

        protected ListTargetSource(ObservedTargetList list)
        {
            targetList = list;
        }

        public override void CollectTargets(ICollection<Binding> targets)
        {
            lock (targetList)
            {
                targetList.CopyTo(targets);
            }
        }

        public override Binding FirstTarget()
        {
            lock (targetList)
            {
                // First() indexes the backing list, so the count is checked first; an empty list
                // yields null.
                if (targetList.Count() > 0)
                {
                    return targetList.First();
                }
            }
            return null;
        }

        /// <summary>
        /// Picks the target closest to the unit that owns the sequence, preferring targets that
        /// have a Role. A candidate with a role replaces a role-less best at any distance, while a
        /// role-less candidate never replaces a best that has a role. Example: the first target has
        /// no role and sits at squared distance 4, and the second has a role at 100, so the second
        /// is returned.
        /// </summary>
        public override Binding NearestTarget()
        {
            Binding nearest = null;
            double nearestDistance;
            lock (targetList)
            {
                if (targetList.Count() == 0)
                {
                    return null;
                }
                nearest = targetList.First();
                // Starting at infinity lets the first candidate, which is the seed itself, pass
                // the distance test and set a real distance.
                nearestDistance = double.PositiveInfinity;
                Binding self = Owner().Owner();
                Entity selfEntity = self.Collider;
                Vector2 selfPosition = selfEntity.Origin;
                foreach (Binding candidate in targetList)
                {
                    Entity candidateEntity = candidate.Collider;
                    Vector2 candidatePosition = candidateEntity.Origin;
                    // The squared length avoids a square root and orders targets the same way as
                    // the true distance.
                    float distance = (candidatePosition - selfPosition).LengthSquared();
                    if (nearest.Role != null)
                    {
                        // Equal distances are not skipped, so among equally close targets the
                        // later one wins.
                        if (candidate.Role == null || distance > nearestDistance)
                        {
                            continue;
                        }
                    }
                    else if (candidate.Role == null && distance > nearestDistance)
                    {
                        continue;
                    }
                    nearest = candidate;
                    nearestDistance = distance;
                }
            }
            return nearest;
        }

        /// <summary>
        /// With no targets, raises the trigger (deactivated handlers, triggered handlers, repeat
        /// decrement) before Activate runs its activated handlers. Otherwise it only removes the
        /// first target when that target is inactive and leaves later ones untouched.
        /// </summary>
        protected override void OnActivate()
        {
            lock (targetList)
            {
                if (targetList.Count() == 0)
                {
                    RaiseTriggered();
                    return;
                }
                Binding first = targetList.First();
                if (!first.IsActive())
                {
                    targetList.Remove(first);
                }
            }
        }

        internal override void OnRefreshed()
        {
            base.OnRefreshed();
        }
    }
}
