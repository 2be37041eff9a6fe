/*
 * A quadtree holds actors keyed by their Id and placed by each actor's cached bounding sphere. The
 * tree also carries a deferred action queue and a tick value for its owner to read and set.
 */
using Microsoft.Xna.Framework;

namespace Geometry
{
    public sealed class BoundedActor : QuadTreeNode<Id<Actor>, Actor>
    {
        private DeferredActionQueue actionQueue;
        private Tick tick;

        /// <summary>
        /// Capacity only sizes the action queue; area and minSize go to the quadtree base.
        /// </summary>
        public BoundedActor(int capacity, float minSize, AABox2 area)
            : base(area, minSize, new MultiLevelIndex<AABox2, AABox2, Id<Actor>, Actor>.ContainerResolver(TryGetBounds),
                new MultiLevelIndex<AABox2, AABox2, Id<Actor>, Actor>.KeySelector(GetKey))
        {
            actionQueue = new DeferredActionQueue(capacity);
        }

        public DeferredActionQueue GetActionQueue()
        {
            return actionQueue;
        }

        /// <summary>
        /// An infinite radius yields an infinite box and false. Otherwise the sphere is projected
        /// onto X and Z, e.g. center (3, 1, 5) with radius 2 gives AABox2(3, 5, 2).
        /// </summary>
        private static bool TryGetBounds(Actor actor, out AABox2 box)
        {
            if (double.IsPositiveInfinity(actor.GetCachedBounds().Radius))
            {
                box = new AABox2(actor.GetCachedBounds().Center.X, actor.GetCachedBounds().Center.Y, float.PositiveInfinity, float.PositiveInfinity);
                return false;
            }


            box = new AABox2(actor.GetCachedBounds().Center.X, actor.GetCachedBounds().Center.Z, actor.GetCachedBounds().Radius);
            return true;
        }

        private static Id<Actor> GetKey(Actor actor)
        {
            return actor.Id;
        }

        public Tick Tick()
        {
            return tick;
        }

        /// <summary>
        /// The tick is only stored here and never advanced by this class.
        /// </summary>
        public void SetTick(Tick value)
        {
            tick = value;
        }
    }
}
