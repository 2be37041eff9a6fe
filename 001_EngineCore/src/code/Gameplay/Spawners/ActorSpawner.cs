namespace Geometry
{
    public enum ActorFlags
    {
        Enabled = 1,
        Collidable = 8,
        Static = 16,
        Trigger = 32
    }

    public struct GridCell
    {
        public ushort Value0;
        public ushort Value1;
        public ushort Value2;
        public bool IsSet;
    }

    public delegate void ActorVisibilityHandler(Actor actor, CollisionShape consumer, bool visible);
}
