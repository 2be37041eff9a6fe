using System;
using Microsoft.Xna.Framework;

namespace Geometry
{
    /// <summary>
    /// A point plus a direction
    /// </summary>
    /// <remarks>
    /// A segment is degenerate when the direction has zero length.
    /// Segments are value types.
    /// You can compare segments for equality using <see cref="op_Equality"/>, <see cref="op_Inequality"/>, <see cref="Equals"/>, and <see cref="GetHashCode"/>.
    /// </remarks>
    public struct Segment3
    {
        /// <summary>
        /// The starting point of the segment.
        /// </summary>
        public Vector3 Origin;

        /// <summary>
        /// The direction of the segment, from its starting point to its end point.
        /// </summary>
        public Vector3 Direction;

        /// <summary>
        /// Gets or sets the end point of the segment.
        /// </summary>
        /// <value>The end point of the segment.</value>
        public Vector3 EndPoint
        {
            get { return Origin + Direction; }
            set
            {
                // Only the new end is checked. Origin stays fixed and Direction is recomputed from
                // it.
                Guard.RequireFinite(value);
                Direction = value - Origin;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Segment3"/> struct.
        /// </summary>
        /// <param name="origin">The starting point of the segment.</param>
        /// <param name="end">The end point of the segment.</param>
        /// <exception cref="System.ArgumentException">One or more parameters are NaN, NegativeInfinity, or PositiveInfinity.</exception>
        public Segment3(Vector3 origin, Vector3 end)
        {
            // The constructors and Set reject non-finite input; FromSegment2, the default value
            // and direct field writes do not.
            Guard.RequireFinite(origin);
            Guard.RequireFinite(end);
            Origin = origin;
            Direction = end - origin;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Segment3"/> struct.
        /// </summary>
        /// <param name="origin">The starting point of the segment.</param>
        /// <param name="end">The end point of the segment.</param>
        /// <exception cref="System.ArgumentException">One or more parameters are NaN, NegativeInfinity, or PositiveInfinity.</exception>
        public Segment3(ref Vector3 origin, ref Vector3 end)
        {
            // Same checks as the by-value overload; the ref arguments are only read.
            Guard.RequireFinite(origin);
            Guard.RequireFinite(end);
            Origin = origin;
            Direction = end - origin;
        }

        /// <summary>
        /// Creates a segment in the plane z = 0 from a 2D segment.
        /// </summary>
        /// <param name="segment">The 2D segment.</param>
        /// <returns>The 3D segment.</returns>
        public static Segment3 FromSegment2(Segment segment)
        {
            Vector2 start = segment.start;
            Vector2 delta = segment.delta;
            var result = new Segment3();
            // Both z components are zero, so the segment lies flat in the z = 0 plane.
            result.Origin = new Vector3(start, 0f);
            result.Direction = new Vector3(delta, 0f);
            return result;
        }

        /// <summary>
        /// Creates a segment at the given height from a 2D segment.
        /// </summary>
        /// <param name="segment">The 2D segment.</param>
        /// <param name="height">The height of the segment.</param>
        /// <returns>The 3D segment.</returns>
        public static Segment3 FromSegment2AtHeight(Segment segment, float height)
        {
            Vector2 start = segment.start;
            Vector2 delta = segment.delta;
            var result = new Segment3();
            result.Origin = new Vector3(start, height);
            // Only the origin is lifted; Direction keeps z = 0, so the segment stays horizontal at
            // the given height.
            result.Direction = new Vector3(delta, 0f);
            return result;
        }

        /// <summary>
        /// Whether this segment has zero length
        /// </summary>
        /// <value>whether this segment has zero length</value>
        public bool IsDegenerate
        {
            // Exact comparison, so a very short but nonzero direction does not count as
            // degenerate.
            get { return Direction.LengthSquared() == 0; }
        }

        /// <summary>
        /// The length of this segment.
        /// </summary>
        /// <returns>the length of this segment</returns>
        public double Length()
        {
            // The float length is widened to double; no extra precision is gained.
            return Direction.Length();
        }

        /// <summary>
        /// The squared length of this segment.
        /// </summary>
        /// <returns>the squared length of this segment.</returns>
        public double LengthSquared()
        {
            return Direction.LengthSquared();
        }

        /// <summary>
        /// Intersects this segment with a plane given by an axis
        /// </summary>
        /// <param name="plane">the plane to intersect with</param>
        /// <param name="intersection">the point of intersection, or a vector of NaN or infinities</param>
        /// <returns>whether the intersection occurred</returns>
        public bool IntersectPlane3(ref AxisAngle plane, out Vector3 intersection)
        {
            var planePoint = plane.ToScaledAxisCopy();
            var other = planePoint - Origin;
            float dot;
            Vector3.Dot(ref plane.Axis, ref other, out dot);
            // dot is zero when Origin lies in the plane. That counts as a hit at the origin, even
            // when the whole segment lies in the plane.
            if (dot == 0)
            {
                intersection = Origin;
                return true;
            }
            float directionDot;
            Vector3.Dot(ref plane.Axis, ref Direction, out directionDot);
            // A direction parallel to the plane, with the origin off it, never meets it; NaN marks
            // this case.
            if (directionDot == 0)
            {
                intersection = new Vector3(float.NaN, float.NaN, float.NaN);
                return false;
            }
            // t is where the line meets the plane: below 0 is before Origin (negative infinity),
            // above 1 is past the end (positive infinity). Example: Origin (0,0,0), Direction
            // (0,0,4), plane point (0,0,1), axis (0,0,1) gives 1/4 = 0.25 and the hit (0,0,1).
            var t = dot / directionDot;
            if (t < 0)
            {
                intersection = new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
                return false;
            }
            if (t > 1)
            {
                intersection = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
                return false;
            }
            intersection = Origin + Direction*t;
            return true;
        }

        /// <summary>
        /// Intersects this segment with a plane
        /// </summary>
        /// <param name="plane">the plane to intersect with</param>
        /// <param name="intersection">the point of intersection, or a vector of NaN or infinities</param>
        /// <returns>whether the intersection occurred</returns>
        public bool IntersectPlane(ref Plane plane, out Vector3 intersection)
        {
            // With the plane equation Normal·p + D = 0, the point Normal * -D lies on the plane
            // only when Normal has unit length. Otherwise the hit point is off.
            var normalTimesDistance = plane.Normal;
            var distance = -plane.D;
            var planePoint = new Vector3(
                normalTimesDistance.X*distance,
                normalTimesDistance.Y*distance,
                normalTimesDistance.Z*distance);
            var other = planePoint - Origin;
            float dot;
            Vector3.Dot(ref plane.Normal, ref other, out dot);
            // Same cases as IntersectPlane3: origin on the plane is a hit, a parallel direction
            // gives NaN, and t outside 0..1 gives infinities.
            if (dot == 0)
            {
                intersection = Origin;
                return true;
            }

            float directionDot;
            Vector3.Dot(ref plane.Normal, ref Direction, out directionDot);
            if (directionDot == 0)
            {
                intersection = new Vector3(float.NaN, float.NaN, float.NaN);
                return false;
            }
            var t = dot / directionDot;
            if (t < 0)
            {
                intersection = new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
                return false;
            }
            if (t > 1)
            {
                intersection = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
                return false;
            }
            intersection = Origin + Direction*t;
            return true;
        }

        /// <summary>
        /// Computes the squared distance between this segment and a point
        /// </summary>
        /// <param name="point">the point to determine the distance to</param>
        /// <param name="t"> when the method completes t gest set to the param t the closest point on this segment has</param>
        /// <returns>the squared distance between this segment and the point</returns>
        public float SquaredDistanceTo(ref Vector3 point, ref float t)
        {
            // Whatever t holds on entry is ignored; it is overwritten with the clamped parameter
            // of the closest point.
            var v = point - Origin;

            Vector3.Dot(ref Direction, ref v, out t);
            float distance;
            Vector3.Dot(ref Direction, ref Direction, out distance);
            // A zero-length segment gives t = 0, so the distance is measured to Origin. The
            // variable distance holds the squared length here and is reused for the result.
            t = distance == 0 ? 0 : t/distance;

            // Clamping keeps the closest point on the segment rather than on its infinite line.
            if (t < 0)
                t = 0;
            else if (t > 1)
                t = 1;

            var p = Origin + t*Direction;
            var d = point - p;

            Vector3.Dot(ref d, ref d, out distance);
            return distance;
        }

        /// <summary>
        /// Calculates the closest point on this segment to a given location.
        /// </summary>
        /// <param name="location">The location to test.</param>
        /// <param name="result">When the method completes, result is set an contains the point on this segment that's
        /// closest to the provided location point.</param>
        public void ClosestPoint(ref Vector3 location, out Vector3 result)
        {
            var v = location - Origin;

            float dot;
            Vector3.Dot(ref Direction, ref v, out dot);
            float distance;
            Vector3.Dot(ref Direction, ref Direction, out distance);
            // A degenerate segment has only its origin as a closest point, and this avoids
            // dividing by zero.
            if (distance == 0)
            {
                result = Origin;
                return;
            }
            // dot now holds the projection parameter, clamped to 0..1 next.
            dot = dot/distance;

            if (dot < 0)
                dot = 0;
            else if (dot > 1)
                dot = 1;

            result = Origin + dot*Direction;
        }

        /// <summary>
        /// Determines whether the specified Object is equal to this instance.
        /// </summary>
        /// <param name="obj">The segment instance to compare against</param>
        /// <returns>True if they are equal; false otherwise</returns>
        public override bool Equals(object obj)
        {
            // Boxed values of any other type are unequal. Components are compared exactly, with no
            // tolerance.
            if (obj == null || obj.GetType() != typeof(Segment3)) return false;
            var segment = (Segment3)obj;
            return Origin == segment.Origin && Direction == segment.Direction;
        }

        /// <summary>
        /// Returns the hashcode for this struct
        /// </summary>
        /// <returns>hashcode</returns>
        public override int GetHashCode()
        {
            // Equal segments have equal components and so equal hashes. Different segments can
            // collide; for example, a zero segment and Origin (1,0,0) with Direction (-1,0,0) both
            // sum to 0.
            return (Origin.X + Math.PI*Origin.Y + Math.E*Origin.Z + Direction.X + Math.PI*Direction.Y +
                    Math.E*Direction.Z).GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified Segments are equal.
        /// </summary>
        /// <param name="value1">The first Segment to compare</param>
        /// <param name="value2">The second Segment to compare</param>
        /// <returns>True if the values are the same; false otherwise.</returns>
        public static bool operator ==(Segment3 value1, Segment3 value2)
        {
            // Exact component comparison, matching Equals.
            return value1.Origin == value2.Origin && value1.Direction == value2.Direction;
        }

        /// <summary>
        /// Determines whether the specified Segments are not equal.
        /// </summary>
        /// <param name="value1">The first Segment to compare.</param>
        /// <param name="value2">The second Segment to compare.</param>
        /// <returns>True if the values are different; false otherwise.</returns>
        public static bool operator !=(Segment3 value1, Segment3 value2)
        {
            return value1.Origin != value2.Origin || value1.Direction != value2.Direction;
        }

        /// <summary> 
        /// Sets a Segment to a new <see cref="Origin"/> and end point.
        /// </summary> 
        /// <param name="origin">The anchor point of the Segment.</param>
        /// <param name="end">The end point of the Segment.</param>
        /// <exception cref="System.ArgumentException">thrown if origin or end contain NaN, NegativeInfinity or PositiveInfinity</exception>
        public void Set(Vector3 origin, Vector3 end)
        {
            // Same validation as the constructors; the fields are left unchanged if either point
            // is rejected.
            Guard.RequireFinite(origin);
            Guard.RequireFinite(end);
            Origin = origin;
            Direction = end - origin;
        }
    }
}
