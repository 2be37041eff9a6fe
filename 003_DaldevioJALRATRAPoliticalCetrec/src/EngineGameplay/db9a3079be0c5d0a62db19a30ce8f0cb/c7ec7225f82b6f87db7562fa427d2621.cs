using System;
using Geometry;

namespace Game
{
    public sealed class LinkRegistry : IDisposable
    {
        private SceneNode actionSource;
        private ClassSlotStore<EntityLink> links = new ClassSlotStore<EntityLink>(1000);

        public LinkRegistry(SceneManager engine)
        {
            this.actionSource = new SceneNode(engine.Bounds());
            this.actionSource.AddHandler(UpdateScheduler.UpdatePhase.Logic, this.CallbackPost);
        }

        public void Dispose()
        {
            this.actionSource.RemoveHandler(UpdateScheduler.UpdatePhase.Logic, this.CallbackPost);
        }

        private void CallbackPost(SceneNode source)
        {
            for (int i = 0; i < this.links.AllocatedCount; i++)
            {
                ushort slot = this.links.SlotIndices[i];
                EntityLink link = this.links.items[(int)slot];
                if (!link.IsLinked())
                {
                    this.links.Release(slot);
                    link.EmptySlot = ushort.MaxValue;
                    i--;
                }
            }
        }

        public void Link(EntityLink link)
        {
            link.EmptySlot = this.links.Add(link);
        }

        public void Unlink(EntityLink link)
        {
            this.links.Release(link.EmptySlot);
            link.EmptySlot = ushort.MaxValue;
        }
    }
}
