namespace Geometry
{
    public sealed class Connector
    {
        public Connector(int size)
        {
            this.identifier
                 = new DeferredActionQueue(size);
        }

        private DeferredActionQueue identifier;

        private Tick channel;

        public DeferredActionQueue Identifier
            =>
            this.identifier;

        public Tick Channel
        {
            get => this.channel;
            set => this.channel = value;
        }
    }
}
