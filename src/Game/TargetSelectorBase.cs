/*
 * Gives a sensor a position and box that follow the entity it rides on, and turns the collision
 * queries into two overridable hooks. Origin uses the target's origin whenever Target() is
 * non-null, else the stored point; Shape builds the box from that origin with Behavior.Speed on
 * both axes. CanCollideWith forwards to IsValidTarget, which by default rejects only the attached
 * entity, and GetCollisionHandler forwards to TryAttach, which by default returns the fallback
 * unchanged.
 */
using System;
using Geometry;
using Microsoft.Xna.Framework;

namespace Game
{
    /// <summary>
    /// A sensor: a collision entity that rides on an entity (Attach) or stands at a point, as large as its
    /// motion's Speed. Its collision test and handler are IsValidTarget and TryAttach.
    /// </summary>
    public abstract class TargetSelectorBase : ProxyEntity
    {
        private DefaultFilter filter;
        private Vector2 position;

        protected TargetSelectorBase()
        {
            Behavior = new Motion();
        }

        /// <summary>
        /// Chains to the parameterless constructor, so Behavior exists before Shape reads its
        /// Speed.
        /// </summary>
        protected TargetSelectorBase(Vector2 position) : this()
        {
            this.position = position;
        }

        public void SetFilter(DefaultFilter value)
        {
            filter = value;
        }

        public Motion GetState()
        {
            return Behavior;
        }

        public Motion GetMotion()
        {
            return Behavior;
        }

        public void Attach(Entity entity)
        {
            AttachTarget(entity);
        }

        public Entity GetParent()
        {
            return Target();
        }

        public override Vector2 Origin
        {
            get { return Target() != null ? Target().Origin : position; }
            // Only the stored point changes; while a target is attached, reads still return the
            // target's origin.
            set { position = value; }
        }

        public override AABox2 Shape
        {
            get
            {
                Vector2 origin = Origin;
                return new AABox2(origin.X, origin.Y, Behavior.Speed, Behavior.Speed);
            }
        }

        public virtual bool IsValidTarget(Entity entity)
        {
            return entity != Target();
        }

        public virtual Action<Entity> TryAttach(Entity entity, Action<Entity> callback)
        {
            return callback;
        }

        public override bool CanCollideWith(Entity other)
        {
            return IsValidTarget(other);
        }

        public override Action<Entity> GetCollisionHandler(Entity other, Action<Entity> fallback)
        {
            return TryAttach(other, fallback);
        }
    }
}
