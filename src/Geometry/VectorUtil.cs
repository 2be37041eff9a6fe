using System;
using Microsoft.Xna.Framework;

namespace Geometry
{
	/// <summary>
	/// Very simple helper class
	/// </summary>
	public static class VectorUtil
	{
		/// <summary>
		/// Computes the angle in degree between two vectors
		/// </summary>
		public static float AngleBetween( Vector2 aFirst, Vector2 aSecond )
		{
			// The parameters are copies, so normalizing them leaves the caller's vectors
			// untouched.
			aFirst.Normalize();
			aSecond.Normalize();
			float dot;
			Vector2.Dot( ref aFirst, ref aSecond, out dot );
			// Rounding can push the dot slightly past -1 or 1, where Acos returns NaN. The result
			// lies in 0..180 and carries no sign.
			float angleInRadian = (float)Math.Acos(MathHelper.Clamp(dot, -1.0f, 1.0f));
			return angleInRadian*180.0f/MathHelper.Pi;
		}

		/// <summary>
		/// Creates a random Vector2 between the range of the two specified floats
		/// </summary>
		public static Vector2 RandomVector2( Random aRandomNumber, float aRangeMinimum, float aRangeMaximum )
		{
			return new Vector2(){X = (float)aRandomNumber.NextDouble()*(aRangeMaximum-aRangeMinimum)+aRangeMinimum,Y = (float)aRandomNumber.NextDouble()*(aRangeMaximum-aRangeMinimum)+aRangeMinimum};
		}
	}
}
