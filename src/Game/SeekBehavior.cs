/*
 * A ListTargetSource that, on activation, links its unit to the nearest target through MoveAction.
 * It raises Triggered when the anchor Attachment has no target. When an anchor target exists but
 * no nearest target is found, it unlinks the unit from the anchor target.
 */
using System;
using Microsoft.Xna.Framework;

namespace Game
{
    public sealed class SeekBehavior : ListTargetSource
    {
        public Action<Binding, Binding> MoveAction;
        private Attachment attachment;
        public SeekBehavior(Binding seeker, Binding anchor, ObservedTargetList targets)
            : base(targets)
        {
            // Public and replaceable; by default it links the unit to the target through the
            // unit's ThrustHost.
            MoveAction = LinkToTarget;
            attachment = new Attachment(anchor, seeker);
        }
        public Binding GetTarget() => attachment.Target;
        protected override void OnActivate()
        {
            // A lost anchor target ends the behavior by raising Triggered and skips the search
            // entirely.
            if (attachment.Target == null)
            {
                RaiseTriggered();
                return;
            }
            Binding nearest = NearestTarget();
            if (nearest != null)
            {
                Vector2 location = nearest.Collider.Origin;
                MoveAction(Unit(), nearest);
            }
            else
            {
                Unit().ThrustHost.Unlink(Unit(), attachment.Target);
            }
        }
        private static void LinkToTarget(Binding unit, Binding target)
        {
            unit.ThrustHost.Link(unit, target);
        }
    }
}
