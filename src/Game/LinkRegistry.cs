/*
 * Holds EntityLinks in a slot store sized 1000 and sweeps out broken ones on each Logic-phase
 * update of a scene node covering the engine bounds. A link is broken once either Attachment loses
 * its target. Release frees the slot and resets RegistrySlot to ushort.MaxValue. Dispose detaches
 * the sweep handler.
 */
using System;
using Geometry;

namespace Game
{
    public sealed class LinkRegistry : IDisposable
    {
        private SceneNode node;
        private ClassSlotStore<EntityLink> links = new ClassSlotStore<EntityLink>(1000);

        public LinkRegistry(SceneManager engine)
        {
            this.node = new SceneNode(engine.Bounds());
            this.node.AddHandler(UpdateScheduler.UpdatePhase.Logic, this.ReleaseBrokenLinks);
        }

        public void Dispose()
        {
            this.node.RemoveHandler(UpdateScheduler.UpdatePhase.Logic, this.ReleaseBrokenLinks);
        }

        private void ReleaseBrokenLinks(SceneNode source)
        {
            // AllocatedCount is re-read each pass because releases shrink it during the loop.
            for (int i = 0; i < this.links.AllocatedCount; i++)
            {
                ushort slot = this.links.SlotIndices[i];
                EntityLink link = this.links.items[slot];
                if (!link.IsLinked())
                {
                    this.links.Release(slot);
                    link.RegistrySlot = ushort.MaxValue;
                    // Stepping back re-checks position i after a release, since the dense index
                    // list changed under it.
                    i--;
                }
            }
        }

        public void Link(EntityLink link)
        {
            // The slot returned by Add is stored on the link so Unlink can free the exact entry.
            link.RegistrySlot = this.links.Add(link);
        }

        public void Unlink(EntityLink link)
        {
            this.links.Release(link.RegistrySlot);
            link.RegistrySlot = ushort.MaxValue;
        }
    }
}
