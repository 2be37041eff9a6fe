/*
 * Defines an abstract simulation entity whose subclasses supply position, velocity, bounding box
 * and transform. The base class stores a layer key as a ushort slot, a pool slot read and written
 * through the ICategory methods, and motion settings. Its two events, LayerKeyChanged and
 * Destroyed, fire only through explicit calls to RaiseLayerKeyChanged and OnDestroyed, and
 * assigning Behavior is one such call path.
 */
#pragma warning disable CS1591, CS0729, CS8673, CS8670

namespace Geometry
{
    using System;
    using System.Runtime.CompilerServices;
    using Microsoft.Xna.Framework;

    /// <summary>Particle-like simulation entity.</summary>
    public abstract class Entity : ICategory
    {
        private Action<Entity, EntityLinks>
            layerKeyChanged;

        private PhysicalCallback destroyed;

        private Motion behavior;

        /// <summary>The particle position.</summary>
        public abstract Vector2 Origin { get; set; }

        /// <summary>The particle velocity.</summary>
        public abstract Vector2 Velocity { get; }

        /// <summary>
        /// Starts at ushort.MaxValue, so a new entity's LayerKey is whatever EntityLinks.FromSlot
        /// yields for that slot until a key is assigned.
        /// </summary>
        private ushort layerSlot = ushort.MaxValue;

        public GridCell Data = default;

        /// <summary>Layer key, stored as a slot number.</summary>
        public EntityLinks LayerKey
        {
            get =>
                EntityLinks.FromSlot(
                    this.layerSlot);
            // Setting the key does not raise LayerKeyChanged; RaiseLayerKeyChanged has to be
            // called separately afterwards.
            set =>
                this.layerSlot =
                    EntityLinks.SlotOf(value);
        }

        /// <summary>
        /// Passes this entity and its current LayerKey, converted back from the stored slot, to the
        /// subscribers; does nothing when none are attached.
        /// </summary>
        public void RaiseLayerKeyChanged()
        {
            if (this.layerKeyChanged != null)
            {
                this.layerKeyChanged(
                        this,
                        this.LayerKey);
            }
        }

        /// <summary>Raised by <see cref="RaiseLayerKeyChanged"/>.</summary>
        public event Action<Entity, EntityLinks> LayerKeyChanged
        {
            // Synchronized locks on this instance, so concurrent subscriptions on one entity
            // cannot lose a delegate combination.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.layerKeyChanged += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.layerKeyChanged -= value;
            }
        }

        /// <summary>Raised by <see cref="OnDestroyed"/>.</summary>
        public event PhysicalCallback Destroyed
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.destroyed += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.destroyed -= value;
            }
        }

        protected void OnDestroyed()
        {
            if (this.destroyed != null)
            {
                this.destroyed(
                        this);
            }
        }

        /// <summary>Motion settings; setting them raises <see cref="Destroyed"/>.</summary>
        public Motion Behavior
        {
            get =>
                this.behavior;
            // Stores the new settings first, then invokes Destroyed handlers, so they already read
            // the updated Behavior.
            set
            {
                this.behavior = value;
                this.OnDestroyed();
            }
        }

        /// <summary>The bounding shape of this entity.</summary>
        public abstract AABox2 Shape { get; }

        /// <summary>The transform of this entity.</summary>
        public abstract AffineTransform Transform { get; set; }

        /// <summary>Returns true if this entity can collide with the other one.</summary>
        public virtual bool CanCollideWith(Entity other)
        {
            return true;
        }

        /// <summary>Returns a handler for a collision with the other entity.</summary>
        public virtual Action<Entity> GetCollisionHandler(
                Entity other,
                Action<Entity> fallback)
        {
            // The base ignores fallback and returns null, so no handler exists unless a subclass
            // overrides this.
            return null;
        }

        /// <summary>
        /// Starts at ushort.MaxValue; the ICategory members GetCategory and SetCategory read and
        /// write it without checks.
        /// </summary>
        private ushort poolSlot = ushort.MaxValue;

        public ushort GetCategory() => this.poolSlot;

        public void SetCategory(ushort value) => this.poolSlot = value;

        protected Entity()
        {
        }
    }
}
