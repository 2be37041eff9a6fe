/*
 * Actor flag bits, a grid cell holding three slot numbers and a set marker, and a
 * visibility-change delegate.
 */
namespace Geometry
{
    public enum ActorFlags
    {
        /// <summary>
        /// Each value is a distinct power of two, so flags can be ORed together.
        /// </summary>
        Enabled = 1,
        Collidable = 8,
        Static = 16,
        Trigger = 32
    }

    public struct GridCell
    {
        public ushort DestroyedSlot;
        public ushort AddedSlot;
        public ushort RemovalSlot;
        public bool IsSet;
    }

    public delegate void ActorVisibilityHandler(Actor actor, CollisionShape consumer, bool visible);
}
