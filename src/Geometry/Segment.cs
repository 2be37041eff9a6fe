/*
 * Stores a 2D line segment as a start point plus an offset to its end, and finds the point on it
 * nearest a given point.
 */
using Microsoft.Xna.Framework;

namespace Geometry
{
    public struct Segment
    {
        public Vector2 start;
        public Vector2 delta;

        public static Segment FromStartEnd(Vector2 start, Vector2 end)
        {
            Segment segment = new Segment();
            segment.start = start;
            segment.delta = end - start;
            return segment;
        }

        public static Segment FromStartDelta(Vector2 start, Vector2 delta)
        {
            Segment segment = new Segment();
            segment.start = start;
            segment.delta = delta;
            return segment;
        }

        public Vector2 EndPoint
        {
            get { return start + delta; }
            // Setting the end keeps start fixed and recomputes delta.
            set { delta = value - start; }
        }

        public Vector2 ClosestPoint(Vector2 point)
        {
            float divisor = delta.LengthSquared();
            // A zero-length segment is a single point, and returning start here avoids dividing by
            // zero.
            if (divisor == 0)
            {
                return start;
            }

            Vector2 toPoint = point - start;
            float factor = Vector2Helpers.Dot(toPoint, delta);
            // iFactor is the position along delta, with 0 at start and 1 at the end. Values
            // outside that range clamp to the nearer endpoint. With start (0,0), delta (4,0) and
            // iFactor 0.25, the result is (1,0).
            float iFactor = factor / divisor;

            if (iFactor < 0)
            {
                return start;
            }
            else if (iFactor > 1)
            {
                return EndPoint;
            }
            else
            {
                return start + delta * iFactor;
            }
        }

        public float DistanceTo(Vector2 point)
        {
            return VectorDistance.Distance(point, ClosestPoint(point));
        }
    }
}
