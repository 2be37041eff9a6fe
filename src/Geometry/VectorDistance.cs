using System;
using Microsoft.Xna.Framework;

namespace Geometry
{
    /// <summary>
    /// Handles distance calculations.
    /// </summary>
    public static class VectorDistance
    {
        #region Squared between Two Vectors

        /// <summary>
        /// Calculates the distance squared between two vectors.
        /// </summary>
        /// <param name="value1">The first point in 2-space.</param>
        /// <param name="value2">The second point in 2-space.</param>
        /// <returns>The distance squared between the values.</returns>
        public static float DistanceSquared(Vector2 value1, Vector2 value2)
        {
            var v1 = value1.X - value2.X;
            var v2 = value1.Y - value2.Y;
            // With no square root, compare this against a squared radius. Very large differences
            // square to float infinity.
            return (v1*v1) + (v2*v2);
        }

        #endregion

        #region Distance Between Two Points

        /// <summary>
        /// Calculates the distance between two vectors.
        /// </summary>
        /// <param name="value1">The first point in 2-space.</param>
        /// <param name="value2">The second point in 2-space.</param>
        /// <returns>The distance between the values.</returns>
        public static float Distance(Vector2 value1, Vector2 value2)
        {
            var distance = DistanceSquared(value1, value2);
            // Math.Sqrt works in double, so the result is narrowed back to float. For (0,0) and
            // (3,4) the squared value 25 gives 5.
            return (float) Math.Sqrt(distance);
        }

        #endregion
    }
}
