/*
 * Transforms a sphere by a world matrix through PositionScale.Transform and reports whether it
 * overlaps the [-1, 1] square in X and Y, with each bound widened by the transformed Scale; Z is
 * not tested.
 */
using Microsoft.Xna.Framework;

namespace Geometry
{
    public static class ClipSpace
    {
        #region Constants
        private const double k_minimumValue = -1.0;

        private const double k_maximumValue = 1.0;
        #endregion

        #region Methods
        public static bool IsVisible(ref Matrix worldMatrix, ref PositionScale sphere)
        {
            PositionScale transformed;

            sphere.Transform(ref worldMatrix, out transformed);

            // The bounds are exclusive; for example Position.X 1.3 with Scale 0.5 passes because
            // 1.3 < 1.5, but Position.X 1.5 does not.
            if (transformed.Position.X > k_minimumValue - transformed.Scale && transformed.Position.X < k_maximumValue + transformed.Scale)
            {
                if (transformed.Position.Y > k_minimumValue - transformed.Scale && transformed.Position.Y < k_maximumValue + transformed.Scale)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion 
    }
}
