/*
 * Holds a ray as an origin and a direction, built from two points with the direction normalized.
 * It offers exact equality, plane intersection and point projection. The intersection and
 * projection methods treat the ray as an infinite line, so results may lie behind Position, and
 * the projections assume Direction has unit length.
 */
#region Using Statements

using System;
using Microsoft.Xna.Framework;

#endregion

namespace Geometry
{
    /// <summary>
    /// Stores an infinite line in world space; or, an axis.
    /// </summary>
    public struct Ray3D
    {
        public Vector3 Position;
        public Vector3 Direction;

        public Ray3D(Vector3 origin, Vector3 destination)
        {
            Guard.RequireFinite(origin);
            Guard.RequireFinite(destination);
            
            Position = origin;
            // Only the unit direction from origin toward destination is kept; the distance between
            // the two points is discarded.
            Direction = destination - origin;
            Direction.Normalize();
        }

        public Ray3D(ref Vector3 origin, ref Vector3 destination)
        {
            Guard.RequireFinite(origin);
            Guard.RequireFinite(destination);

            Position = origin;
            Direction = destination - origin;
            Direction.Normalize();
        }

        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != typeof(Ray3D)) return false;
            var other = (Ray3D)obj;
            if (Position == other.Position)
                return Direction == other.Direction;
            return false;
        }

        public override int GetHashCode()
        {
            // Weights the components by pi and e in double arithmetic; equal rays give equal sums,
            // so they give equal hashes.
            return (Position.X + Math.PI * Position.Y + Math.E * Position.Z + Direction.X + Math.PI * Direction.Y + Math.E * Direction.Z).GetHashCode();
        }

        public static bool operator ==(Ray3D l1, Ray3D l2)
        {
            if (l1.Position == l2.Position)
                return l1.Direction == l2.Direction;
            
            return false;
        }

        public static bool operator !=(Ray3D l1, Ray3D l2)
        {
            return l1.Position != l2.Position || l1.Direction != l2.Direction;
        }

        /// <summary>
        /// Sets the ray from an origin and a point it passes through.
        /// </summary>
        /// <param name="origin">The origin of the ray.</param>
        /// <param name="destination">A point along the ray.</param>
        public void Set(Vector3 origin, Vector3 destination)
        {
            Guard.RequireFinite(origin);
            Guard.RequireFinite(destination);

            Position = origin;
            Direction = destination - origin;
            Direction.Normalize();
        }

        /// <summary>
        /// Creates a ray on the Z = 0 plane from a two-dimensional segment.
        /// </summary>
        /// <param name="segment">The source segment.</param>
        public static Ray3D FromRay2D(Segment segment)
        {
            var ray = new Ray3D();
            ray.Position = new Vector3(segment.start, 0f);
            // Unlike the constructors and Set, this does not normalize Direction, which keeps the
            // segment's length, so GetSquaredDistance and GetClosestPoint scale their projection
            // by that length.
            ray.Direction = new Vector3(segment.delta, 0f);
            return ray;
        }

        /// <summary>
        /// Creates a ray from a two-dimensional segment using the given Z component.
        /// </summary>
        /// <param name="segment">The source segment.</param>
        /// <param name="z">The Z component.</param>
        public static Ray3D FromRay2D(Segment segment, float z)
        {
            var ray = new Ray3D();
            ray.Position = new Vector3(segment.start, z);
            ray.Direction = new Vector3(segment.delta, 0f);
            return ray;
        }

        /// <summary>
        /// Gets whether the ray has a zero direction.
        /// </summary>
        public bool HasNoDirection
        {
            get
            {
                // True for a default Ray3D or for one built by FromRay2D from a zero-length
                // segment.
                return Direction.LengthSquared() == 0f;
            }
        }

        public bool IntersectPlane(ref AxisAngle plane, out Vector3 intersection)
        {
            // Uses the scaled axis as a point on the plane, so for a unit axis divP is the signed
            // distance from Position to the plane.
            var planePoint = plane.ToScaledAxisCopy();
            var toPlane = planePoint - Position;

            float divP;
            Vector3.Dot(ref plane.Axis, ref toPlane, out divP);
            // This is checked before the parallel case, so a ray whose origin lies on the plane
            // returns its origin and true, even when the ray runs inside the plane.
            if (divP == 0)
            {
                intersection = Position;
                
                return true;
            }

            float divD;
            Vector3.Dot(ref plane.Axis, ref Direction, out divD);
            if (divD == 0)
            {
                intersection = new Vector3(float.NaN, float.NaN, float.NaN);
                
                return false;
            }

            // t may be negative, which gives a hit behind Position.
            var t = divP / divD;
            intersection = Position + Direction * t;
            
            return true;
        }

        public bool IntersectPlane(ref Plane plane, out Vector3 intersection)
        {
            // For a unit Normal, Normal * -D satisfies Normal·p + D = 0 and so lies on the plane.
            // Example: Normal (0,0,1) and D = -5 give (0,0,5); a ray from the origin along +Z then
            // gets divP 5, divD 1, t 5 and a hit at (0,0,5).
            var planePoint = plane.Normal * -plane.D;
            var toPlane = planePoint - Position;

            float divP;
            Vector3.Dot(ref plane.Normal, ref toPlane, out divP);
            if (divP == 0)
            {
                intersection = Position;
                
                return true;
            }

            float divD;
            Vector3.Dot(ref plane.Normal, ref Direction, out divD);
            if (divD == 0)
            {
                // A ray parallel to the plane and off it has no hit, and the out value is filled
                // with NaN components.
                intersection = new Vector3(float.NaN, float.NaN, float.NaN);
                
                return false;
            }

            var t = divP / divD;
            intersection = Position + Direction * t;
            
            return true;
        }

        public float GetSquaredDistance(ref Vector3 point, ref float distance)
        {
            var toPoint = point - Position;
            // The ref argument is overwritten with the signed distance along Direction to the foot
            // of the perpendicular. For example, an origin at zero, Direction (1,0,0) and point
            // (3,4,0) set it to 3 and return 16.
            Vector3.Dot(ref Direction, ref toPoint, out distance);

            var projected = Position + (distance * Direction);
            var difference = point - projected;
            float squaredDistance;
            Vector3.Dot(ref difference, ref difference, out squaredDistance);
            return squaredDistance;
        }

        public void GetClosestPoint(ref Vector3 point, out Vector3 projected)
        {
            var toPoint = point - Position;
            float distance;
            Vector3.Dot(ref Direction, ref toPoint, out distance);
            projected = Position + (distance * Direction);
        }
    }
}
