/*
 * Owns one scene and the objects built over it. The constructor creates the SceneManager, a
 * LinkRegistry over it and an EntityLinks over its bounds, then starts the scene. Dispose takes
 * these down again. A static Random is shared by every instance; GetRandom returns null until
 * InitializeRandom runs and again after ResetRandom.
 */
namespace Game
{
    using System;
    using Geometry;

    public sealed class SimulationHost : IDisposable
    {
        private static Random random;
        private SceneManager context;
        private LinkRegistry links;
        private EntityLinks view;

        public SimulationHost()
        {
            this.context = new SceneManager();
            this.links = new LinkRegistry(this.context);
            this.view = new EntityLinks(this.context.Bounds());
            // The scene is started only after the registry and the view have been built over it.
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
            // The links are disposed before the scene is stopped, and the context is then cleared
            // so that a second Dispose skips the stop.
            this.links.Dispose();
            if (this.context != null)
            {
                this.context.Stop();
                this.context = null;
            }
            this.view = null;
        }

        public SceneManager GetWorld()
        {
            return this.context;
        }

        public LinkRegistry GetLinks()
        {
            return this.links;
        }

        public EntityLinks GetView()
        {
            return this.view;
        }
    }
}
