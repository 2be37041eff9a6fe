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
            MoveAction = WorldLocationChanged;
            attachment = new Attachment(anchor, seeker);
            return;
        }
        public Binding GetTarget() => attachment.Target;
        protected override void OnActivate()
        {
            if (attachment.Target == null)
            {
                RaiseTriggered();
                return;
            }
            Binding Nearest = NearestTarget();
            if (Nearest != null)
            {
                Vector2 Location = Nearest.AsAttachable.Origin;
                MoveAction(Target(), Nearest);
            }
            else
            {
                Target().Sink.Unlink(Target(), attachment.Target);
            }
            return;
        }
        private static void WorldLocationChanged(Binding InBody, Binding InParentBody)
        {
            InBody.Sink.Link(InBody, InParentBody);
            return;
        }
    }
}
