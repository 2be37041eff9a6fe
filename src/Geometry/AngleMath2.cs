/*
 * Converts float angles between degrees and radians; value overloads return the result, ref
 * overloads overwrite the caller's variable using a float literal factor.
 */
using Microsoft.Xna.Framework;

namespace Geometry
{
	public static class AngleMath2
	{
		public static float ToRadians(float degrees)
		{
			return degrees * MathHelper.Pi / 180f;
		}

        public static void ToRadians(ref float angle)
        {
            angle = angle * 0.017453292f;
        }

		public static float ToDegrees(float radians)
		{
			return radians * 180f / MathHelper.Pi;
		}

        public static void ToDegrees(ref float angle)
        {
            angle = angle * 57.295776f;
        }
	}
}
