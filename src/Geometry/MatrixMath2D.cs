/*
 * Builds, compares, validates, rounds and adjusts 2D AffineTransform values, which the code treats
 * as a linear part M11, M12, M21, M22 plus a translation M31, M32. Factories call the
 * AffineTransform constructor directly, and those that take an angle then call Rotate on the
 * result. Normalize, SetRotation, Round and WrapTranslation change the caller's transform in place
 * through ref.
 */
using System;
using Microsoft.Xna.Framework;

namespace Geometry
{
	public static class MatrixMath2D
	{
		/// <summary>
		/// Returns false at the first element whose difference lies outside the inclusive range
		/// [-epsilon, epsilon], or [-epsilonTranslation, epsilonTranslation] for M31 and M32. For
		/// example, M11 values 1.0 and 1.0005 with epsilon 0.001 give a difference of -0.0005,
		/// which is within range.
		/// </summary>
		public static bool AreNear(ref AffineTransform transform,
			ref AffineTransform equalTo, float epsilon, float epsilonTranslation)
		{
			float negativeEpsilon = -epsilon;

			float difference = transform.M11 - equalTo.M11;

			if (difference < negativeEpsilon)
			{
				return false;
			}

			if (difference > epsilon)
			{
				return false;
			}



			difference = transform.M12 - equalTo.M12;

			if (difference < negativeEpsilon)
			{
				return false;
			}

			if (difference > epsilon)
			{
				return false;
			}



			difference = transform.M21 - equalTo.M21;

			if (difference < negativeEpsilon)
			{
				return false;
			}

			if (difference > epsilon)
			{
				return false;
			}



			difference = transform.M22 - equalTo.M22;

			if (difference < negativeEpsilon)
			{
				return false;
			}

			if (difference > epsilon)
			{
				return false;
			}



			double negativeEpsilonTranslation = -epsilonTranslation;

			difference = transform.M31 - equalTo.M31;

			if (difference < negativeEpsilonTranslation)
			{
				return false;
			}

			if (difference > epsilonTranslation)
			{
				return false;
			}



			difference = transform.M32 - equalTo.M32;

			if (difference < negativeEpsilonTranslation)
			{
				return false;
			}

			if (difference > epsilonTranslation)
			{
				return false;
			}



			return true;
		}



		/// <summary>
		/// Rejects a transform whose first row (M11, M12) or second row (M21, M22) is entirely
		/// zero. The final expression compares each element with itself, which is false only for
		/// NaN, so any NaN makes the transform invalid, while infinities still pass.
		/// </summary>
		public static bool IsValid(ref AffineTransform transform)
		{
			if (transform.M11 == 0f && transform.M12 == 0f)
			{
				return false;
			}

			if (transform.M21 == 0f && transform.M22 == 0f)
			{
				return false;
			}

			return transform.M11 == transform.M11 && transform.M12 == transform.M12 &&
				transform.M21 == transform.M21 && transform.M22 == transform.M22 &&
				transform.M31 == transform.M31 && transform.M32 == transform.M32;
		}



		/// <summary>
		/// Scales each row of the linear part to unit length, keeping its direction and dropping
		/// its scale, then applies the default rounding of 7 and 6 digits. For example, the row (3,
		/// 4) has magnitude 5 and becomes (0.6, 0.8). A zero row gives 1/0 = infinity and 0 *
		/// infinity = NaN, so check IsValid first.
		/// </summary>
		public static void Normalize(ref AffineTransform transform)
		{
			float oneOverMagnitude = 1f / (float)Math.Sqrt(
				transform.M11 * transform.M11 + transform.M12 * transform.M12);

			transform.M11 = transform.M11 * oneOverMagnitude;
			transform.M12 = transform.M12 * oneOverMagnitude;

			oneOverMagnitude = 1f / (float)Math.Sqrt(
				transform.M21 * transform.M21 + transform.M22 * transform.M22);

			transform.M21 = transform.M21 * oneOverMagnitude;
			transform.M22 = transform.M22 * oneOverMagnitude;

			Round(ref transform);
		}



		/// <summary>
		/// Rounds only the linear part, in double through Math.Round, which rounds a midpoint to
		/// the even neighbour and throws ArgumentOutOfRangeException for digits outside 0 to 15,
		/// then casts back to float; the translation is left untouched.
		/// </summary>
		public static void Round(ref AffineTransform transform, int numberOfDigitsRight)
		{
			transform.M11 = (float)Math.Round(transform.M11, numberOfDigitsRight);
			transform.M12 = (float)Math.Round(transform.M12, numberOfDigitsRight);
			transform.M21 = (float)Math.Round(transform.M21, numberOfDigitsRight);
			transform.M22 = (float)Math.Round(transform.M22, numberOfDigitsRight);
		}

		/// <summary>
		/// Ten decimal places are finer than float precision for values near 1, so the visible
		/// effect is mostly that magnitudes below 5e-11 become zero.
		/// </summary>
		public static void Round2(ref AffineTransform transform)
		{
			Round(ref transform, 10);
		}



		public static void Round(ref AffineTransform transform, int numberOfDigitsRight,
			int translationNumberOfDigitsRight)
		{
			Round(ref transform, numberOfDigitsRight);
			transform.M31 = (float)Math.Round(transform.M31, translationNumberOfDigitsRight);
			transform.M32 = (float)Math.Round(transform.M32, translationNumberOfDigitsRight);
		}

		public static void Round(ref AffineTransform transform)
		{
			Round(ref transform, 7, 6);
		}



		/// <summary>
		/// Keeps each row's current length as its scale, points the first row along the normalized
		/// direction and the second row along the perpendicular (-y, x). For example, direction (0,
		/// 2) with row lengths 2 and 3 gives M11 0, M12 2, M21 -3, M22 0.
		/// </summary>
		public static void SetRotation(ref AffineTransform transform, ref Vector2 direction)
		{
			Vector2 axis = Vector2.Normalize(direction);
			float scaleX = (float)Math.Sqrt(transform.M11 * transform.M11 + transform.M12 * transform.M12);
			float scaleY = (float)Math.Sqrt(transform.M21 * transform.M21 + transform.M22 * transform.M22);
			transform.M11 = axis.X * scaleX;
			transform.M12 = axis.Y * scaleX;
			transform.M21 = -axis.Y * scaleY;
			transform.M22 = axis.X * scaleY;
		}

		public static void CreateRotation(out AffineTransform transform, float angle)
		{
			transform = AffineTransform.Identity;
			transform.Rotate(angle);
		}

		/// <summary>
		/// Always throws ApplicationException, so any call fails at run time.
		/// </summary>
		public static float Transform(ref AffineTransform transform, float value)
		{
			throw new ApplicationException("MatrixMath2D.Transform has been deprecated. See code for details.");
		}



		/// <summary>
		/// The translation factories all use an identity linear part (1, 0, 0, 1).
		/// </summary>
		public static void CreateTranslation(out AffineTransform transform, Vector2 translation)
		{
			transform = new AffineTransform(1f, 0f, 0f, 1f, translation.X, translation.Y);
		}

		public static void CreateTranslation(out AffineTransform transform, float x, float y)
		{
			transform = new AffineTransform(1f, 0f, 0f, 1f, x, y);
		}

		public static void CreateTranslationX(out AffineTransform transform, float x)
		{
			transform = new AffineTransform(1f, 0f, 0f, 1f, x, 0f);
		}

		public static void CreateTranslationY(out AffineTransform transform, float y)
		{
			transform = new AffineTransform(1f, 0f, 0f, 1f, 0f, y);
		}



		public static void CreateScale(out AffineTransform transform, float scaleX, float scaleY)
		{
			transform = new AffineTransform(scaleX, 0f, 0f, scaleY, 0f, 0f);
		}

		public static void CreateScale(out AffineTransform transform, float scale)
		{
			transform = new AffineTransform(scale, 0f, 0f, scale, 0f, 0f);
		}



		/// <summary>
		/// The translation is passed to the constructor before Rotate is called.
		/// CreateTranslatedRotation instead assigns x and y after Rotate, so those values stay
		/// exactly as given.
		/// </summary>
		public static void CreateRotatedTranslation(out AffineTransform transform, Vector2 translation, float angle)
		{
			CreateTranslation(out transform, translation);
			transform.Rotate(angle);
		}

		public static void CreateRotatedTranslation(out AffineTransform transform, float x, float y, float angle)
		{
			transform = new AffineTransform(1f, 0f, 0f, 1f, x, y);
			transform.Rotate(angle);
		}



		/// <summary>
		/// The scale is put on the diagonal before Rotate, so the rotation is applied to the
		/// already scaled linear part.
		/// </summary>
		public static void CreateScaledTransform(out AffineTransform transform, float x, float y,
			float angle, float scale)
		{
			transform = new AffineTransform(scale, 0f, 0f, scale, x, y);
			transform.Rotate(angle);
		}

		public static void CreateScaledTransform(out AffineTransform transform, float x, float y,
			float angle, float scaleX, float scaleY)
		{
			transform = new AffineTransform(scaleX, 0f, 0f, scaleY, x, y);
			transform.Rotate(angle);
		}



		public static void CreateScaledTranslation(out AffineTransform transform, float x, float y, float scale)
		{
			transform = new AffineTransform(scale, 0f, 0f, scale, x, y);
		}

		public static void CreateScaledTranslation(out AffineTransform transform, float x, float y,
			float scaleX, float scaleY)
		{
			transform = new AffineTransform(scaleX, 0f, 0f, scaleY, x, y);
		}



		public static void CreateScaledRotation(out AffineTransform transform, float angle, float scale)
		{
			transform = new AffineTransform(scale, 0f, 0f, scale, 0f, 0f);
			transform.Rotate(angle);
		}

		public static void CreateScaledRotation(out AffineTransform transform, float angle,
			float scaleX, float scaleY)
		{
			transform = new AffineTransform(scaleX, 0f, 0f, scaleY, 0f, 0f);
			transform.Rotate(angle);
		}



		public static void CreateTranslatedRotation(out AffineTransform transform, float x, float y, float angle)
		{
			transform = new AffineTransform(1f, 0f, 0f, 1f, 0f, 0f);
			transform.Rotate(angle);
			transform.M31 = x;
			transform.M32 = y;
		}



		/// <summary>
		/// Puts the region's width and height on the diagonal and its left-top corner in the
		/// translation. For example, Left 10, Top 20, Width 100, Height 50 gives (100, 0, 0, 50,
		/// 10, 20).
		/// </summary>
		public static void CreateFromRegion(out AffineTransform transform, ref AABox2 region)
		{
			transform = new AffineTransform(region.Width, 0f, 0f, region.Height,
				region.Left, region.Top);
		}



		/// <summary>
		/// Wraps the translation into [Left, Left + Width) and [Top, Top + Height). C# % keeps the
		/// sign of the dividend, so a negative remainder has one width or height added back. For
		/// example, with Left 0, Width 10 and M31 -3, the remainder is -3 and the result is 7. A
		/// zero or negative size sets that coordinate to Left or Top.
		/// </summary>
		public static void WrapTranslation(ref AffineTransform transform, AABox2 region)
		{
			float x = transform.M31 - region.Left;
			float y = transform.M32 - region.Top;

			float width = region.Width;

			if (width <= 0f)
			{
				x = region.Left;
			}
			else
			{
				x %= width;

				if (x < 0f)
				{
					x += width;
				}

				x += region.Left;
			}

			float height = region.Height;

			if (height <= 0f)
			{
				y = region.Top;
			}
			else
			{
				y %= height;

				if (y < 0f)
				{
					y += height;
				}

				y += region.Top;
			}

			transform.M31 = x;
			transform.M32 = y;
		}



		/// <summary>
		/// Takes the X and Z axes of a 3D matrix: M11, M13, M31 and M33 become the linear part, and
		/// M41 and M43 become the translation, so every Y component is dropped.
		/// </summary>
		public static void FromMatrix(ref Matrix matrix, out AffineTransform transform)
		{
			transform = new AffineTransform(matrix.M11, matrix.M13, matrix.M31, matrix.M33,
				matrix.M41, matrix.M43);
		}
	}
}
