/*
 * Defines an attack that announces a hit and then deals randomised damage to the target.
 */
using System;

using Daldevio.Engine.Resources;
using Geometry;

namespace Game
{
    public sealed class Projectile : IAttack
    {
        private IHost<Binding> pending;
        private float duration;
        private FloatRange damageRange;
        private float timeOut;

        /// <summary>
        /// The empty default handler means Hit can be invoked when no one has subscribed.
        /// </summary>
        public static event Action<Binding, Binding, Projectile> Hit = delegate { };

        public Projectile(IHost<Binding> pending, float duration, FloatRange damageRange, float timeOut)
        {
            this.pending = pending;
            this.duration = duration;
            this.damageRange = damageRange;
            this.timeOut = timeOut;
        }

        public static void RaiseHit(Binding source, Binding target, Projectile projectile)
        {
            Hit(source, target, projectile);
        }

        public IHost<Binding> Pending
        {
            get { return pending; }
        }

        /// <summary>
        /// Hit listeners and resource hooks run before damage lands, and the hook may change
        /// locator. The damage is damageRange.Lerp of a fraction in [0, 1) taken from the
        /// simulation's random source.
        /// </summary>
        public void Apply(Binding source, Binding target, ref Locator locator)
        {
            RaiseHit(source, target, this);
            GlobalEvents.ResourceHooks.RaiseRestoring(source, target, this, ref locator);
            target.Health.TakeDamage(this.damageRange.Lerp((float)SimulationHost.GetRandom().NextDouble()));
        }
    }
}
