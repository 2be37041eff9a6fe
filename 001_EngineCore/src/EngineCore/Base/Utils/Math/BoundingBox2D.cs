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
        public static bool IsVisible(ref Matrix worldMatrix, ref PositionScale box2D)
        {
            PositionScale transformedBox2D;

            box2D.Transform(ref worldMatrix, out transformedBox2D);

            if (transformedBox2D.Position.X > k_minimumValue - transformedBox2D.Scale && transformedBox2D.Position.X < k_maximumValue + transformedBox2D.Scale)
            {
                if (transformedBox2D.Position.Y > k_minimumValue - transformedBox2D.Scale && transformedBox2D.Position.Y < k_maximumValue + transformedBox2D.Scale)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion 
    }
}
