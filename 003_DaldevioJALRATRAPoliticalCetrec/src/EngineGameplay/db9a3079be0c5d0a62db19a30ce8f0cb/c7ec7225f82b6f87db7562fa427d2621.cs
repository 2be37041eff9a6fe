using System;

namespace Game
{
    public sealed class LinkRegistry : IDisposable
    {
        private ActionSource actionSource;
        private SlotPool<EntityLink> links = new SlotPool<EntityLink>(1000);

        public LinkRegistry(Engine2 engine)
        {
            this.actionSource = new ActionSource(engine);
            this.actionSource.AddPostCallback(this.CallbackPost);
        }

        public void Dispose()
        {
            this.actionSource.RemovePostCallback(this.CallbackPost);
        }

        private void CallbackPost(ActionSource source)
        {
            for (int i = 0; i < this.links.Count(); i++)
            {
                ushort slot = this.links.ActiveIndices[i];
                EntityLink link = this.links.Items[(int)slot];
                if (!link.IsLinked())
                {
                    this.links.Free(slot);
                    link.EmptySlot = ushort.MaxValue;
                    i--;
                }
            }
        }

        public void Link(EntityLink link)
        {
            link.EmptySlot = this.links.Allocate(link);
        }

        public void Unlink(EntityLink link)
        {
            this.links.Free(link.EmptySlot);
            link.EmptySlot = ushort.MaxValue;
        }
    }
}
