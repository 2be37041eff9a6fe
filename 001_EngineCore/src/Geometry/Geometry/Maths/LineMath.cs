using System;
using Microsoft.Xna.Framework;

namespace Geometry
{
    public static class CollisionTests
    {
        public static bool IntersectsCircle(Segment a, BoundingCircle b)
        {
            Vector2 d = a.ClosestPoint(b.center);
            float distance = VectorDistance.DistanceSquared(d, b.center);
            return distance <= b.RadiusSquared;
        }

        public static bool IntersectsCircle(AABox2 a, BoundingCircle b)
        {
            if (a.Left - b.radius > b.center.X || a.Right + b.radius < b.center.X)
                return false;

            if (a.Bottom + b.radius < b.center.Y || a.Top - b.radius > b.center.Y)
                return false;

            Vector2 d = a.Center - b.center;
            var aX = Math.Abs(d.X);
            var aY = Math.Abs(d.Y);

            if (aX < a.Extents.X)
                if (aY < a.Extents.Y)
                    return true;

            if (aX < b.radius)
                if (aX * aX + aY * aY < b.RadiusSquared)
                    return true;

            if (IntersectsCircle(a.LeftEdgeFromTop, b)) return true;
            if (IntersectsCircle(a.RightEdgeFromBottom, b)) return true;
            if (IntersectsCircle(a.BottomEdgeFromLeft, b)) return true;
            return IntersectsCircle(a.TopEdgeFromRight, b);
        }
    }
}
