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
		public float Distance;

		/// <summary>
		/// A normal vector, when specified in the constructure it is automatically normalized
		/// </summary>
		/// <param name="normal">Normal vector on a plane (normalized automatically)</param>
		/// <param name="distance">Distance from origin (along normal vector)</param>
		public AxisAngle( Vector3 normal, float distance )
		{
			Axis = normal;
			Distance = distance;
			// Normalization runs only when the squared length isn't exactly 1. A zero normal has
			// no direction and normalizes to NaN components.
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
			// Distance is kept as given and isn't rescaled by the normalization. For example,
			// normal (0,0,2) with distance 4 describes the plane z = 4.
			Distance = aDistance;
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
			AxisAngle other = (AxisAngle)obj;
			// Exact float comparison of the axis and the distance. Equal values always hash alike,
			// because GetHashCode uses only these fields.
			return Axis == other.Axis && Distance == other.Distance;
		}

		public override int GetHashCode()
		{
			// HashCode calculated from Normal and Distance values...
			return (Axis.X + Math.PI * Axis.Y + Math.E * Axis.Z + Distance/Math.PI).GetHashCode();
		}

		public static bool operator ==( AxisAngle a, AxisAngle b )
		{
			if ( a.Axis == b.Axis )
			{
				return a.Distance == b.Distance;
			}
			return false;
		}

		public static bool operator !=( AxisAngle a, AxisAngle b )
		{
			return !(a.Axis == b.Axis && a.Distance == b.Distance);
		}

		/// <summary>
		/// Retrieve the point on the vector that is only defined in it's distance
		/// </summary>
		public Vector3 ToScaledAxis()
		{
			return new Vector3(Axis.X*Distance,Axis.Y*Distance,Axis.Z*Distance);
		}

		/// <summary>
		/// Retrieve the point on the vector that is only defined in it's distance
		/// </summary>
		public Vector3 ToScaledAxisCopy()
		{
			return new Vector3(Axis.X*Distance,Axis.Y*Distance,Axis.Z*Distance);
		}

		/// <summary>
		/// Returns the signed distance from the vector to a point
		/// </summary>
		public double DistanceToPlane( Vector3 aPoint )
		{
			// Positive on the side the axis points toward. For UnitZ with distance 2, the point
			// (0,0,5) gives 3.
			float dot;
			Vector3.Dot( ref Axis, ref aPoint, out dot );
			return dot-Distance;
		}
		/// <summary>
		/// Returns the absolute distance between the point and the plane
		/// </summary>
		public double AbsoluteDistance( Vector3 aPoint )
		{
			float dot;
			Vector3.Dot(ref Axis,ref aPoint, out dot);
			return Math.Abs(dot-Distance);
		}

		/// <summary>
		/// Projects the point onto the plane along the axis, which assumes a unit axis. Example:
		/// axis Z with distance 2 maps (1,1,5) to (1,1,2).
		/// </summary>
		public void Orthogonalize( ref Vector3 aPoint, out Vector3 projected )
		{
			Vector3 denormalized = aPoint - Axis * Distance;
			float dot;
			Vector3.Dot(ref Axis, ref denormalized, out dot);
			projected = aPoint - Axis*dot;
		}

		public void Orthogonalize( Vector3 aPoint, out Vector3 projected )
		{
			this.Orthogonalize(ref aPoint, out projected);
		}
		
		public Vector3 Orthogonalize( Vector3 aPoint )
		{
			Vector3 projected;
			this.Orthogonalize(ref aPoint, out projected);
			return projected;
		}
	}
}
