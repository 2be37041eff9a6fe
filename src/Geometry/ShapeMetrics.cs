/*
 * Computes the weighted centroid, total weight and weighted sum of squared distances from the
 * centroid, writing each point's Offset back into the caller's array.
 */
namespace Geometry
{
    using Microsoft.Xna.Framework;

    public struct ShapeMetrics
    {
        /// <summary>
        /// Example: (0,0) and (2,0) with weight 1 each give TotalWeight 2, Centroid (1,0), Offsets
        /// (-1,0) and (1,0), and Inertia 2.
        /// </summary>
        public ShapeMetrics(WeightedPoint[] points)
        {
            this.Centroid = default;
            this.TotalWeight = 0;

            for (int i = 0; i < points.Length; i++)
            {
                this.TotalWeight += (points[
                    i].Weight);
                this.Centroid
                     += (points[
                             i].
                             Position * points[
                             i].
                             Weight);
            }

            // When the total weight is zero, as for an empty array, this division gives non-finite
            // components.
            this.Centroid
                 /= this.TotalWeight;

            for (int i = 0; i < points.Length; i++)
            {
                // Array elements are written in place, so the caller sees the offsets.
                points[
                    i].
                    Offset
                     = (
                        points[
                            i].Position
                        -
                        this.Centroid);
            }

            this.Inertia = 0;

            for (int i = 0; i < points.Length; i++)
            {
                this.Inertia
                     += (
                        points[
                                i].
                                Offset.LengthSquared() * points[
                                i].
                                Weight);
            }
        }

        [LoaderTag]
        public Vector2 Centroid;

        [
            ProviderTag]
        public readonly float Inertia;

        [
            ProviderTag]
        public readonly float TotalWeight;
    }
}
