/*
 * Tracks units near a binding by acting as a target selector attached to that binding's entity.
 * Colliders that reach TryAttach are mapped to their units and kept in an ObservedTargetList,
 * which drops units when they are released and empties when the owner is released. The range is
 * stored in the selector state's Speed field, and setting it attaches or detaches the selector.
 * IsValidTarget accepts a collider only if its unit is another active, not yet tracked unit that
 * also passes the base check; the friendly variant adds a privilege comparison between roles.
 * TimerState is a plain holder of timer fields.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Geometry;

namespace Game
{
    public class TargetTracker : TargetSelectorBase
    {
        private Binding owner;

        public readonly ObservedTargetList targets;

        /// <summary>
        /// The list is owned by the same binding, so releasing the binding clears the tracked
        /// targets.
        /// </summary>
        public TargetTracker(Binding binding)
        {
            owner = binding;
            targets = new ObservedTargetList(binding);
            SetFilter(new DefaultFilter());
        }

        protected Binding Owner()
        {
            return owner;
        }

        public float Range()
        {
            return GetState().Speed;
        }

        /// <summary>
        /// Does nothing when the value is unchanged. Zero detaches the selector; any other value
        /// attaches it to the owner's entity unless it already has a parent.
        /// </summary>
        public void Range(float value)
        {
            if (GetState().Speed == value)
            {
                return;
            }
            GetState().Speed = value;
            if (value == 0)
            {
                Detach();
            }
            else
            {
                if (GetParent() == null)
                {
                    Attach(owner.Entity);
                }
            }
        }

        /// <summary>
        /// Checks in order: the entity must be an AgentCollider with a unit, and that unit must not
        /// be the owner, must be active and must not already be tracked. Any failed check gives
        /// null.
        /// </summary>
        protected Binding FindTarget(Entity entity)
        {
            AgentCollider collider = entity as AgentCollider;
            if (collider == null)
            {
                return null;
            }
            if (collider.GetUnit() == null)
            {
                return null;
            }
            Binding contact = collider.GetUnit();
            if (contact.Equals(Owner()))
            {
                return null;
            }
            if (!contact.IsActive())
            {
                return null;
            }
            if (targets.Contains(contact))
            {
                return null;
            }
            return contact;
        }

        protected bool CanTrack(Entity entity)
        {
            Binding candidate = FindTarget(entity);
            if (candidate == null)
            {
                return false;
            }
            // The base check runs only after the unit checks pass.
            return base.IsValidTarget(entity);
        }

        /// <summary>
        /// A candidate without a Role passes; one with a Role passes only when the owner's role
        /// privileges are IsBefore the candidate's. The owner is assumed to have a Role.
        /// </summary>
        protected Binding FindFriendly(Entity entity)
        {
            Binding candidate = FindTarget(entity);
            if (candidate == null)
            {
                return null;
            }
            Role role = candidate.Role;
            if (role != null)
            {
                if (!Owner().Role.GetPrivileges().IsBefore(role.GetPrivileges()))
                {
                    return null;
                }
            }
            return candidate;
        }

        protected bool CanTrackFriendly(Entity entity)
        {
            Binding candidate = FindFriendly(entity);
            if (candidate == null)
            {
                return false;
            }
            return base.IsValidTarget(entity);
        }

        /// <summary>
        /// Adds the collider's unit when it exists, is active and isn't tracked yet; it checks
        /// neither the owner nor the filter, and it always returns null.
        /// </summary>
        public override Action<Entity> TryAttach(Entity entity, Action<Entity> callback)
        {
            AgentCollider collider = entity as AgentCollider;
            if (collider != null)
            {
                Binding contact = collider.GetUnit();
                if (contact != null && contact.IsActive())
                {
                    if (!targets.Contains(contact))
                    {
                        targets.Add(contact);
                    }
                }
            }
            return null;
        }

        public override bool IsValidTarget(Entity entity)
        {
            return CanTrack(entity);
        }
    }

    public sealed class FriendlyTargetTracker : TargetTracker
    {
        public FriendlyTargetTracker(Binding binding) : base(binding)
        {
        }

        /// <summary>
        /// Uses the privilege-aware check in place of the plain one.
        /// </summary>
        public override bool IsValidTarget(Entity entity)
        {
            return CanTrackFriendly(entity);
        }

    }

    /// <summary>
    /// Holds a running flag, remaining time, title, name and visibility, each behind a private
    /// property that reads or writes its field directly.
    /// </summary>
    sealed class TimerState
    {
        bool running;
        TimeSpan remaining;
        string title;
        string name;
        bool visible;

        public TimerState()
        {
        }

        bool Running
        {
            get
            {
                return running;
            }
            set
            {
                running = value;
            }
        }

        TimeSpan Remaining
        {
            get
            {
                return remaining;
            }
            set
            {
                remaining = value;
            }
        }
        string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
            }
        }
        string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }
        bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                visible = value;
            }
        }
    }
}
