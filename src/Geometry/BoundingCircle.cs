using System;
using Microsoft.Xna.Framework;

namespace Geometry {
    /// <summary>
    /// A bounding circle.
    /// </summary>
    public struct BoundingCircle {

        public Vector2 center;
        public float radius;

        /// <summary>
        /// Initializes a new instance of the circle.
        /// </summary>
        public BoundingCircle(Vector2 center, float radius) {
            // Negative radius is rejected. Zero is allowed and describes a single point.
            Guard.RequireNonNegative(radius);

            this.center = center;
            this.radius = radius;
        }

        /// <summary>
        /// Initializes a new instance of the circle around the centroid of the points.
        /// </summary>
        public BoundingCircle(Vector2[] points) {
            Guard.ThrowIfNull(points, "Point array must be non-null.");
            Guard.Require(points.Length > 0, "Point array must have at least one element.");

            // First, find "centerish" point
            center = points[0];

            for(int i = 1; i < points.Length; ++i) {
                center.X += points[i].X;
                center.Y += points[i].Y;
            }

            float inverseCount = 1.0f / points.Length;
            center.X *= inverseCount;
            center.Y *= inverseCount;

            // Now, find max distance from there
            float maxDistanceSquared = 0.0f;
            for(int i = 0; i < points.Length; ++i) {
                float distanceSquared = (points[i] - center).LengthSquared();
                if(distanceSquared > maxDistanceSquared) {
                    maxDistanceSquared = distanceSquared;
                }
            }

            radius = (float)Math.Sqrt(maxDistanceSquared);
        }

        /// <summary>
        /// Gets the squared-radius of the circle.
        /// </summary>
        public double RadiusSquared {
            get {
                // Squared in float and then widened to double.
                return radius * radius;
            }
        }

        /// <summary>
        /// Gets the box that bounds the circle.
        /// </summary>
        public AABox2 GetBounds() {
            return AABox2.FromCenterAndUniformExtents(center, radius);
        }

        /// <summary>
        /// Returns the circle transformed by the given transform.
        /// </summary>
        public BoundingCircle Transform(AffineTransform transform) {
            Vector2 newCenter;
            transform.TransformPoint(ref center, out newCenter);
            Vector2 radiusVector = new Vector2(radius, 0);
            Vector2 transformedRadius;
            transform.TransformVector(ref radiusVector, out transformedRadius);
            return new BoundingCircle(newCenter, transformedRadius.Length());
        }
    }
}
