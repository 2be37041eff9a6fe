/*
 * Builds, checks and compares XNA matrices in the row-vector layout, where the first three rows
 * hold the axes and M41..M43 the translation. Builders mostly write into out parameters, with
 * overloads that differ only in taking inputs by ref or by value. No method keeps state, so calls
 * can come in any order.
 */
using System;
using Microsoft.Xna.Framework;

namespace Geometry
{
	/// <summary>
	/// Common matrix helpers</summary>
	public static class MatrixUtil
	{
		/// <summary>
		/// Checks that none of the three axis rows is all zero and that no axis or translation element is NaN.
		/// </summary>
		/// <param name="aMatrix">The matrix to test.</param>
		/// <returns>True if the matrix is usable, false otherwise</returns>
		public static bool IsUsable( ref Matrix aMatrix )
		{
			// Rows are tested for all zeros first, so one empty axis is enough to reject the
			// matrix; a scale of 0 on Y, for example, empties the second row.
			if ( aMatrix.M11 == 0 && aMatrix.M12 == 0 && aMatrix.M13 == 0 )
			{
				return false;
			}
			if ( aMatrix.M21 == 0 && aMatrix.M22 == 0 && aMatrix.M23 == 0 )
			{
				return false;
			}
			if ( aMatrix.M31 == 0 && aMatrix.M32 == 0 && aMatrix.M33 == 0 )
			{
				return false;
			}
			// x != x holds only for NaN, so these checks reject any NaN among the nine axis
			// elements.
			if ( aMatrix.M11 != aMatrix.M11 || aMatrix.M12 != aMatrix.M12 || aMatrix.M13 != aMatrix.M13 )
			{
				return false;
			}
			if ( aMatrix.M21 != aMatrix.M21 || aMatrix.M22 != aMatrix.M22 || aMatrix.M23 != aMatrix.M23 )
			{
				return false;
			}
			if ( aMatrix.M31 != aMatrix.M31 || aMatrix.M32 != aMatrix.M32 || aMatrix.M33 != aMatrix.M33 )
			{
				return false;
			}
			// Of the last row and column only M41..M43 are examined; M14, M24, M34 and M44 may
			// hold anything.
			if ( aMatrix.M41 != aMatrix.M41 || aMatrix.M42 != aMatrix.M42 )
			{
				return false;
			}
			return aMatrix.M43 == aMatrix.M43;
		}

		/// <summary>
		/// Normalizes a matrix in order to get rid of precision errors which accumulates during a lot calculations.
		/// </summary>
		public static void NormalizeRows( ref Matrix aMatrix )
		{
			float l;
			// Each axis row is scaled by the inverse of its length: a row (3, 4, 0) has length 5,
			// so l = 0.2 and the row becomes (0.6, 0.8, 0). A zero row makes l infinite and the
			// row NaN.
			l = 1.0f/(float)Math.Sqrt(aMatrix.M11*aMatrix.M11+aMatrix.M12*aMatrix.M12+aMatrix.M13*aMatrix.M13);
			aMatrix.M11 = aMatrix.M11*l;
			aMatrix.M12 = aMatrix.M12*l;
			aMatrix.M13 = aMatrix.M13*l;
			l = 1.0f/(float)Math.Sqrt(aMatrix.M21*aMatrix.M21+aMatrix.M22*aMatrix.M22+aMatrix.M23*aMatrix.M23);
			aMatrix.M21 = aMatrix.M21*l;
			aMatrix.M22 = aMatrix.M22*l;
			aMatrix.M23 = aMatrix.M23*l;
			l = 1.0f/(float)Math.Sqrt(aMatrix.M31*aMatrix.M31+aMatrix.M32*aMatrix.M32+aMatrix.M33*aMatrix.M33);
			aMatrix.M31 = aMatrix.M31*l;
			aMatrix.M32 = aMatrix.M32*l;
			aMatrix.M33 = aMatrix.M33*l;
			// Translation and M14, M24, M34 keep their values; only M44 is reset.
			aMatrix.M44 = 1.0f;
		}

		/// <summary>
		/// Rotates a vector using a matrix (Matrix*Vec = new Vec)
		/// </summary>
		/// <param name="aMatrix">Matrix to use</param>
		/// <param name="aInVec">Vector to use</param>
		/// <param name="aOutVec">Transformed vector</param>
		public static void TransformVector( Matrix aMatrix, ref Vector3 aInVec, out Vector3 aOutVec )
		{
			// Each output component is the dot product of the input with one axis row, the
			// transpose of how Vector3.Transform reads the 3x3 part, and translation is ignored.
			// For a pure rotation the transpose is the inverse, so this undoes that rotation.
			aOutVec = new Vector3((aMatrix.M11*aInVec.X+aMatrix.M12*aInVec.Y+aMatrix.M13*aInVec.Z), (aMatrix.M21*aInVec.X+aMatrix.M22*aInVec.Y+aMatrix.M23*aInVec.Z),(aMatrix.M31*aInVec.X+aMatrix.M32*aInVec.Y+aMatrix.M33*aInVec.Z));
		}

		/// <summary>
		/// Transforms a vector along the z-axis with the specified length by the orientation matrix
		/// </summary>
		/// <param name="orientation">Orientation matrix</param>
		/// <param name="z">Z-ratio</param>
		/// <param name="vector">Output vector</param>
		public static void TransformUnitZ( Matrix orientation, float z, out Vector3 vector )
		{
			// Vector3.Transform adds the translation row, so z = 2 gives 2*(M31, M32, M33) + (M41,
			// M42, M43).
			Vector3 vec = new Vector3(0, 0, z );
			Vector3.Transform( ref vec, ref orientation, out vector );
		}

		/// <summary>
		/// The position goes into the fourth row, where XNA row-vector transforms pick up
		/// translation; the overloads below build the same layout.
		/// </summary>
		public static Matrix CreateTranslation( Vector3 aPosition )
		{
			return new Matrix(1,0,0,0,0,1,0,0,0,0,1,0,aPosition.X,aPosition.Y,aPosition.Z,1);
		}
		public static Matrix CreateTranslation( ref Vector3 aPosition )
		{
			return new Matrix(1,0,0,0,0,1,0,0,0,0,1,0,aPosition.X,aPosition.Y,aPosition.Z,1);
		}
		
		public static void CreateTranslation( ref Vector3 aPosition, out Matrix outp )
		{
			outp = new Matrix(1,0,0,0,0,1,0,0,0,0,1,0,aPosition.X,aPosition.Y,aPosition.Z,1);
		}
		
		public static void CreateTranslation( Vector3 aPosition, out Matrix outp )
		{
			outp = new Matrix(1,0,0,0,0,1,0,0,0,0,1,0,aPosition.X,aPosition.Y,aPosition.Z,1);
		}

		public static void CreateTranslation( float x, float y, float z, out Matrix outp )
		{
			outp = new Matrix(1,0,0,0,0,1,0,0,0,0,1,0,x,y,z,1);
		}

		public static void CreateTranslationX( float xpos, out Matrix outp )
		{
			outp = new Matrix(1,0,0,0,0,1,0,0,0,0,1,0,xpos,0,0,1);
		}

		public static void CreateTranslationY( float ypos, out Matrix outp )
		{
			outp = new Matrix(1,0,0,0,0,1,0,0,0,0,1,0,0,ypos,0,1);
		}

		public static void CreateTranslationZ( float zpos, out Matrix outp )
		{
			outp = new Matrix(1,0,0,0,0,1,0,0,0,0,1,0,0,0,zpos,1);
		}

		/// <summary>
		/// Scale factors sit on the diagonal with zero translation.
		/// </summary>
		public static void CreateScale( float sx, float sy, float sz, out Matrix outp )
		{
			outp = new Matrix(sx, 0,0,0, 0,sy,0,0,0,0,sz,0,0,0,0,1);
		}
		
		public static void CreateScale( float amount, out Matrix outp )
		{
			outp = new Matrix(amount, 0,0,0, 0,amount,0,0,0,0,amount,0,0,0,0,1);
		}
		
		public static void CreateFromEulerAngles( float pitch, float yaw, float roll, out Matrix outp )
		{
			// Sines and cosines are computed once and reused. All angles zero give the identity;
			// yaw = pi/2 alone gives rows (0, 0, -1), (0, 1, 0) and (1, 0, 0), turning the third
			// row from +Z to +X.
			float cosPitch = (float)Math.Cos(pitch);
			float cosYaw = (float)Math.Cos(yaw);
			float cosRoll = (float)Math.Cos(roll);
			float sinPitch = (float)Math.Sin(pitch);
			float sinYaw = (float)Math.Sin(yaw);
			float sinRoll = (float)Math.Sin(roll);
			outp = new Matrix( cosRoll*cosYaw+sinRoll*sinPitch*sinYaw, sinRoll*cosPitch, cosRoll*-sinYaw+sinRoll*sinPitch*cosYaw, 0,
			                   -sinRoll*cosYaw+cosRoll*sinPitch*sinYaw, cosRoll*cosPitch, sinRoll*sinYaw+cosRoll*sinPitch*cosYaw, 0,
			                   cosPitch*sinYaw, -sinPitch, cosPitch*cosYaw, 0,
			                   0,0,0,1);
		}

		public static void CreateFromVector( ref Vector3 aPos, out Matrix outp )
		{
			// Each axis row is a cyclic shift of the input, (Z, X, Y), (Y, Z, X) and (X, Y, Z);
			// input (1, 0, 0) gives rows (0, 1, 0), (0, 0, 1) and (1, 0, 0).
			outp = new Matrix(aPos.Z,aPos.X,aPos.Y,0,aPos.Y,aPos.Z,aPos.X,0,aPos.X,aPos.Y,aPos.Z,0,0,0,0,1);
		}

		/// <summary>
		/// Turns the specified spherical vector into a matrix by packing it in the translation part of a matrix
		/// </summary>
		/// <param name="plane">the vector to pack</param>
		/// <param name="outp">The inputted matrix (contains the sperical vector in the translation component)</param>
		public static void CreateFromAxisAngle( ref AxisAngle plane, out Matrix outp )
		{
			// The translation row set by CreateFromVector is overwritten with Axis times Distance,
			// the point ToScaledAxis returns; axis (0, 0, 1) with distance 3 puts (0, 0, 3) in
			// M41..M43.
			MatrixUtil.CreateFromVector( ref plane.Axis, out outp );
			outp.M41 = plane.Axis.X*plane.Distance;
			outp.M42 = plane.Axis.Y*plane.Distance;
			outp.M43 = plane.Axis.Z*plane.Distance;
		}
		public static void CreateLookAt( ref Vector3 aFrom, ref Vector3 aTo, ref Vector3 aUp, out Matrix outp )
		{
			// The rows are the unit direction, aUp cross direction, and direction cross that, so
			// all three are perpendicular units and the third needs no normalizing. aUp parallel
			// to the direction, or aFrom equal to aTo, normalizes a zero vector and yields NaN
			// values.
			Vector3 dir = aTo - aFrom;
			dir.Normalize();
			Vector3 xVec;
			Vector3.Cross( ref aUp, ref dir, out xVec );
			xVec.Normalize();
			Vector3 up;
			Vector3.Cross( ref dir, ref xVec, out up );
			outp = new Matrix( dir.X,dir.Y,dir.Z,0, 
			                   xVec.X,xVec.Y,xVec.Z,0, 
			                   up.X,up.Y,up.Z,0, 
			                   aFrom.X,aFrom.Y,aFrom.Z,1);
		}
		public static void CreateLookAtInverted( ref Vector3 aFrom, ref Vector3 aTo, ref Vector3 aUp, out Matrix outp )
		{
			// Same basis as CreateLookAt with the rows ordered up, side, direction, so the view
			// direction becomes the third axis.
			Vector3 dir = aTo - aFrom;
			dir.Normalize();
			Vector3 xVec;
			Vector3.Cross( ref aUp, ref dir, out xVec );
			xVec.Normalize();
			Vector3 up;
			Vector3.Cross( ref dir, ref xVec, out up );
			outp = new Matrix( up.X,up.Y,up.Z,0, 
			                   xVec.X,xVec.Y,xVec.Z,0, 
			                   dir.X,dir.Y,dir.Z,0, 
			                   aFrom.X,aFrom.Y,aFrom.Z,1);
		}
		public static void CreateLookAt( ref Vector3 aFrom, ref Vector3 aTo, Vector3 aUp, out Matrix outp )
		{
			Vector3 dir = aTo - aFrom;
			dir.Normalize();
			Vector3 xVec;
			Vector3.Cross( ref aUp, ref dir, out xVec );
			xVec.Normalize();
			Vector3 up;
			Vector3.Cross( ref dir, ref xVec, out up );
			outp = new Matrix( dir.X,dir.Y,dir.Z,0, 
			                   xVec.X,xVec.Y,xVec.Z,0, 
			                   up.X,up.Y,up.Z,0, 
			                   aFrom.X,aFrom.Y,aFrom.Z,1);
		}

		public static void CreateFromMatrix3x2( ref AffineTransform aAffine, out Matrix outp )
		{
			// The 2x2 linear part fills the upper-left block, M31 and M32 become the translation
			// M41 and M42, and Z passes through unchanged.
			outp = new Matrix(aAffine.M11,aAffine.M12,0,0,
							  aAffine.M21,aAffine.M22,0,0,
							  0,0,1,0,
							  aAffine.M31,aAffine.M32,0,1);
		}

		public static void ToMatrix3x2( ref Matrix aMatrix, out AffineTransform outp )
		{
			outp = new AffineTransform( aMatrix.M11, aMatrix.M12, aMatrix.M21, aMatrix.M22, aMatrix.M31, aMatrix.M32 );
		}

		/// <summary>
		/// Creates an orthogonal projection matrix (for projecting 2D stuff)
		/// </summary>
		public static void CreateOrthographic( out Matrix aMatrix, float aWidth, float aNearRange, float aFarRange, float aAspect )
		{
			// Width 800 at aspect 2 gives height 400, so x is scaled by 0.0025 and y by 0.005.
			// Near 0 and far 100 give halfZRange -0.01 and offset 0, so z = 0 maps to depth 0 and
			// z = -100 to 1. Equal near and far divide by zero.
			float height = aWidth/aAspect;
			float halfZRange = 1.0f/(aNearRange-aFarRange);
			float zOffset = aNearRange*halfZRange;
			aMatrix = new Matrix( 2.0f/aWidth,0,0,0, 0,2.0f/height,0,0, 0,0,halfZRange,0, 0,0,zOffset,1 );
		}

		/// <summary>
		/// Creates a perspective projection matrix
		/// </summary>
		/// <param name="aMatrix">Target projection matrix</param>
		/// <param name="aFOV">Field of view (in radians)</param>
		/// <param name="aNear">Near clipping plane</param>
		/// <param name="aFar">Far clipping plane</param>
		/// <param name="aAspect">Aspect ratio</param>
		public static void CreatePerspectiveFieldOfView( out Matrix aMatrix, float aFOV, float aNear, float aFar, float aAspect )
		{
			// aspectInverse is the cotangent of half the field of view and scales x, while y gets
			// it times aAspect; a field of view of pi/2 at aspect 1.5 gives 1 for x and 1.5 for y.
			float aspectInverse = 1.0f/(float)Math.Tan( aFOV*0.5f );
			float aspectScaled = aAspect*aspectInverse;
			float halfZRange;
			// With an infinite far plane, far/(near - far) would be infinity over infinity, so its
			// limit -1 is used instead.
			if ( aFar != float.PositiveInfinity )
			{
				halfZRange = aFar/(aNear-aFar);
			}
			else
			{
				halfZRange = -1;
			}
			float zOffset = aNear*halfZRange;
			Guard.RequireFinite(aspectInverse);
			Guard.RequireFinite(aspectScaled);
			Guard.RequireFinite(halfZRange);
			// M34 = -1 copies -z into w, so after the divide a point at z = -aNear lands at depth
			// 0 and one at z = -aFar at 1.
			aMatrix = new Matrix( aspectInverse,0,0,0, 0,aspectScaled,0,0, 0,0,halfZRange,-1, 0,0,zOffset,0 );
		}

		/// <summary>
		/// The argument order picks the sign: point (1, 2, 3) with translation (4, 4, 4) gives (3,
		/// 2, 1) here and (-3, -2, -1) from the overload below.
		/// </summary>
		public static void TranslationDelta( ref Vector3 aPos, ref Matrix aMat, out Vector3 outp )
		{
			outp = new Vector3( aMat.M41-aPos.X, aMat.M42-aPos.Y, aMat.M43-aPos.Z );
		}
		
		public static void TranslationDelta( ref Matrix aMatrix, ref Vector3 aPos, out Vector3 outp )
		{
			outp = new Vector3(aPos.X-aMatrix.M41,aPos.Y-aMatrix.M42,aPos.Z-aMatrix.M43);
		}

		/// <summary>
		/// Checks whether the specified matrix is nearly identical with a specified threshold (use this for simulation calculations!)
		/// </summary>
		public static bool AlmostEquals( ref Matrix aMat, ref Matrix other, float thr, float posThr )
		{
			// Translation is checked against posThr before the nine axis elements are checked
			// against thr, returning false at the first element outside its band. The fourth
			// column is not compared, and a NaN difference fails neither comparison.
			float diff;
			float mPosThr = -posThr;
			diff = aMat.M41-other.M41;
			if ( diff < mPosThr )
			{
				return false;
			}
			if ( diff > posThr )
			{
				return false;
			}
			diff = aMat.M42-other.M42;
			if ( diff < mPosThr )
			{
				return false;
			}
			if ( diff > posThr )
			{
				return false;
			}
			diff = aMat.M43-other.M43;
			if ( diff < mPosThr )
			{
				return false;
			}
			if ( diff > posThr )
			{
				return false;
			}
			float mThr = -thr;
			diff = aMat.M11-other.M11;
			if ( diff < mThr )
			{
				return false;
			}
			if ( diff > thr )
			{
				return false;
			}
			diff = aMat.M12-other.M12;
			if ( diff < mThr )
			{
				return false;
			}
			if ( diff > thr )
			{
				return false;
			}
			diff = aMat.M13-other.M13;
			if ( diff < mThr )
			{
				return false;
			}
			if ( diff > thr )
			{
				return false;
			}
			diff = aMat.M21-other.M21;
			if ( diff < mThr )
			{
				return false;
			}
			if ( diff > thr )
			{
				return false;
			}
			diff = aMat.M22-other.M22;
			if ( diff < mThr )
			{
				return false;
			}
			if ( diff > thr )
			{
				return false;
			}
			diff = aMat.M23-other.M23;
			if ( diff < mThr )
			{
				return false;
			}
			if ( diff > thr )
			{
				return false;
			}
			diff = aMat.M31-other.M31;
			if ( diff < mThr )
			{
				return false;
			}
			if ( diff > thr )
			{
				return false;
			}
			diff = aMat.M32-other.M32;
			if ( diff < mThr )
			{
				return false;
			}
			if ( diff > thr )
			{
				return false;
			}
			diff = aMat.M33-other.M33;
			if ( diff < mThr )
			{
				return false;
			}
			if ( diff > thr )
			{
				return false;
			}
			return true;
		}
	}
}
