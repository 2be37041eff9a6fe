namespace Game
{
    using System;

    public sealed class SimulationHost : IDisposable
    {
        private static Random random;
        private IGameContext context;
        private LinkRegistry links;
        private World view;

        public SimulationHost()
        {
            this.context = new IGameContext();
            this.links = new LinkRegistry(this.context);
            this.view = new World(this.context.GetScene());
            this.context.Start();
        }

        public static Random GetRandom()
        {
            return random;
        }

        public static void InitializeRandom()
        {
            random = new Random();
        }

        public static void ResetRandom()
        {
            random = null;
        }

        public void Dispose()
        {
            this.links.Dispose();
            if (this.context != null)
            {
                this.context.Shutdown();
                this.context = null;
            }
            this.view = null;
        }

        public IGameContext GetWorld()
        {
            return this.context;
        }

        public LinkRegistry GetScheduler()
        {
            return this.links;
        }

        public World GetView()
        {
            return this.view;
        }
    }
}
