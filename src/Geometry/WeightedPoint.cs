/*
 * Defines a weighted point whose Offset slot ShapeMetrics fills relative to the weighted centroid;
 * FromPositions builds such an array from plain positions.
 */
namespace Geometry
{
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;

    public struct WeightedPoint
    {
        /// <summary>
        /// Gives every point the same weight, in the collection's enumeration order; Offset stays
        /// zero until ShapeMetrics runs.
        /// </summary>
        public static WeightedPoint[] FromPositions(
            ICollection<Vector2> positions,
            float weight)
        {
            WeightedPoint[] points = new WeightedPoint[
                positions.Count];
            int index = 0;
            foreach (Vector2 position in positions)
            {
                points[
                    index].
                    Weight = weight;
                points[
                    index].
                    Position = position;
                index++;
            }

            return points;
        }

        /// <summary>Weight.</summary>
        public float Weight;

        /// <summary>Particle position.</summary>
        public Vector2 Position;

        /// <summary>Particle position offset from the weighted centroid.</summary>
        public Vector2 Offset;
    }
}
