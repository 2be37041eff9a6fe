/*
 * Static helpers for XNA Vector2: rounding, NaN and zero tests, dot and cross products, distance,
 * angle conversion, range wrapping and intercept aiming. WrapToRange and FromAngle write through
 * ref and out; the others return their result.
 */
using System;
using Microsoft.Xna.Framework;

namespace Geometry
{	
	/// <summary>
	/// Vector2 の補助関数
	/// </summary>
	public static class Vector2Helpers
	{
		/// <summary>
		/// x,yのどちらかがNaNならfalseを返す
		/// </summary>
		public static bool IsNotNaN( ref Vector2 a )
		{
			return !Single.IsNaN( a.X ) && !Single.IsNaN( a.Y );
		}
		
		public static Vector2 Round( Vector2 a, int precision )
		{
			// Rounds in double and casts back to float; Math.Round needs a precision of 0 to 15.
			a.X = ( float )Math.Round( a.X, precision );
			a.Y = ( float )Math.Round( a.Y, precision );
			return a;
		}
		
		public static Vector2 Round( Vector2 a )
		{
			return Round( a, 10 );
		}
		
		/// <summary>
		/// 外積
		/// </summary>
		public static float Cross2D( ref Vector2 a, ref Vector2 b )
		{
			// The z of the 3D cross product: a=(1,0) and b=(0,1) give 1, and swapping them gives
			// -1.
			return a.X * b.Y - a.Y * b.X;
		}
		
		///<summary> return TRUE if vector is zero.(X==0,Y==0) </summary>
		public static bool IsZero( ref Vector2 a )
		{
			return a.X == 0 && a.Y == 0;
		}
		
		public static Vector2 SwizzledDifference( Vector2 a, Vector2 b )
		{
			// Difference with components swapped: a=(1,5) and b=(0,2) give (3,1).
			return new Vector2( a.Y - b.Y, a.X - b.X );
		}

		public static Vector2 ReverseSwizzledDifference( Vector2 a, Vector2 b )
		{
			return new Vector2( b.Y - a.Y, b.X - a.X );
		}

		/// <summary>
		/// 内積
		/// </summary>
		public static float Dot( Vector2 a, Vector2 b )
		{
			return	a.X * b.X + a.Y * b.Y;
		}
		
		public static float NegatedDot( Vector2 a, Vector2 b )
		{
			return	-a.X * b.X + -a.Y * b.Y;
		}
		
		public static float Cross( Vector2 a, Vector2 b )
		{
			return	-a.Y * b.X + a.X * b.Y;
		}
		
		public static Vector2 Abs( Vector2 a )
		{
			return new Vector2( Math.Abs( a.X ), Math.Abs( a.Y ) );
		}
		
		public static Vector2 Negate( Vector2 a )
		{
			return  new Vector2( -a.X, -a.Y );
		}

		///<summary> ccw90 </summary>
		public static Vector2 Perpendicular( Vector2 a )
		{
			return new Vector2( -a.Y, a.X );
		}
		
		public static float DistanceSquared( Vector2 a, Vector2 b )
		{
			return ( a - b ).LengthSquared();
		}
		
		public static float Distance( Vector2 a, Vector2 b )
		{
			return ( float )Math.Sqrt( DistanceSquared( a, b ) );
		}

		///<summary> 単位ベクトルへ変換 </summary>
		public static Vector2 Normalized( Vector2 a )
		{
			Vector2 dst = new Vector2( a.X, a.Y );
			dst.Normalize();
			return dst;
		}
		
		///<summary> ラジアンを単位ベクトルへ変換 </summary>
		public static void FromAngle( float r, out Vector2 o )
		{
			o = new Vector2( ( float )Math.Cos( r ), ( float )Math.Sin( r ) );
		}

		/// <summary>
		/// 範囲外の値を範囲の幅だけ折り返す
		/// </summary>
		public static void WrapToRange( ref Vector2 r, float min, float max )
		{
			float x = r.X;
			float y = r.Y;
			float z = max - min;
			
			// Shifts by only one range width, so (-3, 25) in 0..10 becomes (7, 15).
			if( x < min ) {
				x += z;
			} else if( x > max ) {
				x -= z;
			}
			
			if( y < min ) {
				y += z;
			} else if( y > max ) {
				y -= z;
			}
			
			r.X = x;
			r.Y = y;
		}
		
		public static Vector2 PredictIntercept(ref Vector2 origin, float speed, ref Vector2 target, ref Vector2 targetSpeed)
		{
			// With d = target - origin, solves (speed² - |v|²)t² - 2(v·d)t - |d|² = 0 for the time
			// at which the shot reaches the target.
			float a = speed * speed - targetSpeed.LengthSquared();
			float b = -2.0f * Dot(targetSpeed, (target - origin));
			float c = -(target -origin).LengthSquared();

			// Takes the larger root. For origin (0,0), target (10,0) at rest and speed 5: a is 25
			// and c is -100, so t is 2.
			float t = (-b + (float)Math.Sqrt(b * b - 4.0f * a * c)) / (2.0f * a);

			return target + (t * targetSpeed);
		}
	}
}
