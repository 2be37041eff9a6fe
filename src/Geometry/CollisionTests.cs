/*
 * Tests circles against segments and axis-aligned boxes. The box test first rejects by axis spans,
 * then accepts when either center lies inside the other shape, and otherwise falls back to the
 * segment test on each of the four edges.
 */
using System;
using Microsoft.Xna.Framework;

namespace Geometry
{
    public static class CollisionTests
    {
        public static bool IntersectsCircle(Segment segment, BoundingCircle circle)
        {
            // Comparing squared values avoids a square root, and equality counts as a hit, so a
            // circle just touching the segment intersects.
            Vector2 closest = segment.ClosestPoint(circle.center);
            float distance = VectorDistance.DistanceSquared(closest, circle.center);
            return distance <= circle.RadiusSquared;
        }

        public static bool IntersectsCircle(AABox2 box, BoundingCircle circle)
        {
            if (box.Left - circle.radius > circle.center.X || box.Right + circle.radius < circle.center.X)
                return false;

            if (box.Bottom + circle.radius < circle.center.Y || box.Top - circle.radius > circle.center.Y)
                return false;

            Vector2 offset = box.Center - circle.center;
            var absX = Math.Abs(offset.X);
            var absY = Math.Abs(offset.Y);

            if (absX < box.Extents.X)
                if (absY < box.Extents.Y)
                    return true;

            if (absX < circle.radius)
                if (absX * absX + absY * absY < circle.RadiusSquared)
                    return true;

            // Example: a box with extents (1,1) at the origin and a radius 1 circle at (1.5,0)
            // fail both center tests, but the right edge is at squared distance 0.25, so they hit.
            if (IntersectsCircle(box.LeftEdgeFromTop, circle)) return true;
            if (IntersectsCircle(box.RightEdgeFromBottom, circle)) return true;
            if (IntersectsCircle(box.BottomEdgeFromLeft, circle)) return true;
            return IntersectsCircle(box.TopEdgeFromRight, circle);
        }
    }
}
