/*
 * Represents a rotation quaternion as a mutable value type with public X, Y, Z and W fields, with
 * Identity as (0, 0, 0, 1). Values come from an axis and angle or from raw components. They are
 * composed with the product operator, rescaled to unit length in place by Normalize, and blended
 * by Slerp.
 */
using System;
using Microsoft.Xna.Framework;

namespace Daldevio.Engine.Geometry3D
{
    [Serializable()]
    public struct Quaternion
    {
        public static readonly Quaternion Identity = new Quaternion(0, 0, 0, 1);

        public float W;
        public float X;
        public float Y;
        public float Z;

        /// <summary>
        /// The axis is divided by its own length, so any non-zero axis gives a unit quaternion,
        /// while a zero axis makes scale infinite or NaN. The angle is in radians and is halved:
        /// angle π about (0, 0, 2) gives about (0, 0, 1, 0).
        /// </summary>
        public Quaternion(Vector3 axis, float angle) 
        {
            float axisLength = (float)Math.Sqrt((axis.X * axis.X) + (axis.Y * axis.Y) + (axis.Z * axis.Z));
            float halfAngle = 0.5f * angle;
            float scale = ((float)Math.Sin(halfAngle)) / axisLength;
            this.X = scale * axis.X;
            this.Y = scale * axis.Y;
            this.Z = scale * axis.Z;
            this.W = (float)Math.Cos(halfAngle);
        }

        public Quaternion(float x, float y, float z, float w) 
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        /// <summary>
        /// This is the Hamilton product. The result applies b's rotation first and then a's, and a
        /// * b generally differs from b * a.
        /// </summary>
        public static Quaternion operator * (Quaternion a, Quaternion b)
        {
		    return new Quaternion( 
			    a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
			    a.W * b.Y + a.Y * b.W + a.Z * b.X - a.X * b.Z,
			    a.W * b.Z + a.Z * b.W + a.X * b.Y - a.Y * b.X,
			    a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z );
        }

        /// <summary>
        /// All four components are scaled by the reciprocal of the 4D length, so an all-zero
        /// quaternion gives NaN components.
        /// </summary>
        public void Normalize()
        {
            float InvLength =  1.0f / (float)Math.Sqrt(X * X + Y * Y + Z * Z + W * W);
            X *= InvLength;
            Y *= InvLength;
            Z *= InvLength;
            W *= InvLength;
        }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
	        Quaternion result;
	        result = new Quaternion();

	        // cosom is the 4D dot product, which is the cosine of the angle between a and b when
	        // both are unit length.
	        float cosom = a.W * b.W + a.X * b.X + a.Y * b.Y + a.Z * b.Z;

	        // Equal or opposite unit inputs give an |cosom| of 1, and rounding can push it past 1,
	        // where Acos returns NaN. In that case a is returned unchanged.
	        if (Math.Abs(cosom) >= 1.0f) {
		        result.W = a.W;
		        result.X = a.X;
		        result.Y = a.Y;
		        result.Z = a.Z;
		        return result;
	        }

	        float omega = (float)Math.Acos(cosom);
	        float sinom = (float)Math.Sqrt(1.0f - cosom*cosom);

	        // Near-parallel inputs would mean dividing by a tiny sinom, so plain linear blending
	        // is used instead, with b negated when cosom is negative. This result is not
	        // renormalized.
	        if (Math.Abs(sinom) < 0.001f)
	        {
		        float scaleb = cosom < 0 ? -t : t;
		        result.W = a.W * (1.0f - t) + b.W * scaleb;
		        result.X = a.X * (1.0f - t) + b.X * scaleb;
		        result.Y = a.Y * (1.0f - t) + b.Y * scaleb;
		        result.Z = a.Z * (1.0f - t) + b.Z * scaleb;
		        return result;
            }

	        // Example: a = Identity, b = 90 degrees about Z = (0, 0, 0.7071, 0.7071), t = 0.5.
	        // Then omega = π/4 and both scales are sin(π/8)/0.7071 ≈ 0.5412, giving W ≈ 0.9239 and
	        // Z ≈ 0.3827, a 45 degree turn about Z.
	        float scalep = (float)Math.Sin((1.0f - t) * omega) / sinom;
	        float scaleq = (float)Math.Sin(t * omega) / sinom;

	        result.W = a.W * scalep + b.W * scaleq;
	        result.X = a.X * scalep + b.X * scaleq;
	        result.Y = a.Y * scalep + b.Y * scaleq;
	        result.Z = a.Z * scalep + b.Z * scaleq;

	        return result;
        }

        /// <summary>
        /// Components are written in X, Y, Z, W order, using the current culture's number format.
        /// </summary>
        public override string ToString()
        {
            return ""+X + ", " + Y + ", " + Z + ", " + W;
        }
    }
}
