/*
 * Pairs a DeferredActionQueue, built once from the constructor's size and exposed read-only, with
 * a Tick value that callers get and set freely.
 */
namespace Geometry
{
    public sealed class Connector
    {
        public Connector(int size)
        {
            this.queue
                 = new DeferredActionQueue(size);
        }

        private DeferredActionQueue queue;

        private Tick tick;

        public DeferredActionQueue Queue
            =>
            this.queue;

        public Tick Tick
        {
            get => this.tick;
            set => this.tick = value;
        }
    }
}
