using System;
using Microsoft.Xna.Framework;

namespace Geometry
{
	/// <summary>
	/// Normalized axis combined with a distance along that axis (for example a plane given by its normal and distance from origin)
	/// </summary>
	public struct AxisAngle
	{
		public Vector3 Axis;
		public float Angle;

		/// <summary>
		/// A normal vector, when specified in the constructure it is automatically normalized
		/// </summary>
		/// <param name="normal">Normal vector on a plane (normalized automatically)</param>
		/// <param name="distance">Distance from origin (along normal vector)</param>
		public AxisAngle( Vector3 normal, float distance )
		{
			Axis = normal;
			Angle = distance;
			if ( normal.LengthSquared() != 1.0f )
			{
				Axis.Normalize();
			}
		}
		/// <summary>
		/// A normal
		/// </summary>
		/// <param name="aNormalX">X normal value (normal will be normalized automatically)</param>
		/// <param name="aNormalY">Y normal value (normal will be normalized automatically)</param>
		/// <param name="aNormalZ">Z normal value (normal will be normalized automatically)</param>
		/// <param name="aDistance">Distance from center along the normal vector</param>
		public AxisAngle( float aNormalX, float aNormalY, float aNormalZ, float aDistance )
		{
			Axis = new Vector3(aNormalX,aNormalY,aNormalZ);
			Angle = aDistance;
			if ( Axis.LengthSquared() != 1.0f )
			{
				Axis.Normalize();
			}
		}

		public static readonly AxisAngle UnitZ = new AxisAngle(new Vector3(0,0,1), 0 );
		public static readonly AxisAngle UnitY = new AxisAngle(new Vector3(0,1,0), 0 );
		public static readonly AxisAngle UnitX = new AxisAngle(new Vector3(1,0,0), 0 );

		public override bool Equals( object obj )
		{
			if ( obj == null || obj.GetType() != typeof ( AxisAngle ) )
			{
				return false;
			}
			AxisAngle o = (AxisAngle)obj;
			return Axis == o.Axis && Angle == o.Angle;
		}

		public override int GetHashCode()
		{
			// HashCode calculated from Normal and Distance values...
			return (Axis.X + Math.PI * Axis.Y + Math.E * Axis.Z + Angle/Math.PI).GetHashCode();
		}

		public static bool operator ==( AxisAngle a, AxisAngle b )
		{
			if ( a.Axis == b.Axis )
			{
				return a.Angle == b.Angle;
			}
			return false;
		}

		public static bool operator !=( AxisAngle a, AxisAngle b )
		{
			return !(a.Axis == b.Axis && a.Angle == b.Angle);
		}

		/// <summary>
		/// Retrieve the point on the vector that is only defined in it's distance
		/// </summary>
		public Vector3 ToScaledAxis()
		{
			return new Vector3(Axis.X*Angle,Axis.Y*Angle,Axis.Z*Angle);
		}

		/// <summary>
		/// Retrieve the point on the vector that is only defined in it's distance
		/// </summary>
		public Vector3 ToScaledAxisCopy()
		{
			return new Vector3(Axis.X*Angle,Axis.Y*Angle,Axis.Z*Angle);
		}

		/// <summary>
		/// Returns the signed distance from the vector to a point
		/// </summary>
		public double DistanceToPlane( Vector3 aPoint )
		{
			float dot;
			Vector3.Dot( ref Axis, ref aPoint, out dot );
			return dot-Angle;
		}
		/// <summary>
		/// Returns the absolute distance between the point and the plane
		/// </summary>
		public double AbsoluteAngle( Vector3 aPoint )
		{
			float dot;
			Vector3.Dot(ref Axis,ref aPoint, out dot);
			return Math.Abs(dot-Angle);
		}

		public void Orthogonalize( ref Vector3 aPoint, out Vector3 cp )
		{
			Vector3 denormalized = aPoint - Axis * Angle;
			float dot;
			Vector3.Dot(ref Axis, ref denormalized, out dot);
			cp = aPoint - Axis*dot;
		}

		public void Orthogonalize( Vector3 aPoint, out Vector3 cp )
		{
			this.Orthogonalize(ref aPoint, out cp);
		}
		
		public Vector3 Orthogonalize( Vector3 aPoint )
		{
			Vector3 outp;
			this.Orthogonalize(ref aPoint, out outp);
			return outp;
		}
	}
}
