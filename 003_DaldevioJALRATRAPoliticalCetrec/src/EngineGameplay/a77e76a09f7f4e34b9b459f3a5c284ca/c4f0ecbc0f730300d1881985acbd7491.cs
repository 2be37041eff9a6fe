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
                Vector2 Location = ((IEntity)Nearest.AsAttachable).GetPosition();
                MoveAction(Target(), Nearest);
            }
            else
            {
                Target().Sink.Halt(Target(), attachment.Target);
            }
            return;
        }
        private static void WorldLocationChanged(Binding InBody, Binding InParentBody)
        {
            InBody.Sink.MoveTowards(InBody, InParentBody);
            return;
        }
    }
}
