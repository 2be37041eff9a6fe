using System;
using Microsoft.Xna.Framework;

namespace Daldevio.Engine.Geometry3D
{
    /// <summary>
    /// A dummy replacement.
    /// </summary>
    [Serializable()]
    public struct Quaternion
    {
        public static readonly Quaternion Identity = new Quaternion(0, 0, 0, 1);

        public float W;
        public float X;
        public float Y;
        public float Z;

        public Quaternion(Vector3 a, float b) 
        {
            float num2 = (float)Math.Sqrt((double)((a.X * a.X) + (a.Y * a.Y) + (a.Z * a.Z)));
            float num = 0.5f * b;
            float num3 = ((float)Math.Sin((double)num)) / num2;
            this.X = num3 * a.X;
            this.Y = num3 * a.Y;
            this.Z = num3 * a.Z;
            this.W = (float)Math.Cos((double)num); ;
        }

        public Quaternion(float x, float y, float z, float w) 
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public static Quaternion operator * (Quaternion a, Quaternion b)
        {
		    return new Quaternion( 
			    a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
			    a.W * b.Y + a.Y * b.W + a.Z * b.X - a.X * b.Z,
			    a.W * b.Z + a.Z * b.W + a.X * b.Y - a.Y * b.X,
			    a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z );
        }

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
	        Quaternion _out;
	        _out = new Quaternion();

	        float cosom = a.W * b.W + a.X * b.X + a.Y * b.Y + a.Z * b.Z;

	        if ((float)Math.Abs(cosom) >= 1.0f) {
		        _out.W = a.W;
		        _out.X = a.X;
		        _out.Y = a.Y;
		        _out.Z = a.Z;
		        return _out;
	        }

	        float omega = (float)Math.Acos(cosom);
	        float sinom = (float)Math.Sqrt(1.0f - cosom*cosom);

	        if ((float)Math.Abs(sinom) < 0.001f)
	        {
		        float scaleb = cosom < 0 ? -t : t;
		        _out.W = a.W * (1.0f - t) + b.W * scaleb;
		        _out.X = a.X * (1.0f - t) + b.X * scaleb;
		        _out.Y = a.Y * (1.0f - t) + b.Y * scaleb;
		        _out.Z = a.Z * (1.0f - t) + b.Z * scaleb;
		        return _out;
            }

	        float scalep = (float)Math.Sin((1.0f - t) * omega) / sinom;
	        float scaleq = (float)Math.Sin(t * omega) / sinom;

	        _out.W = a.W * scalep + b.W * scaleq;
	        _out.X = a.X * scalep + b.X * scaleq;
	        _out.Y = a.Y * scalep + b.Y * scaleq;
	        _out.Z = a.Z * scalep + b.Z * scaleq;

	        return _out;
        }

        public override string ToString()
        {
            return ""+X + ", " + Y + ", " + Z + ", " + W;
        }
    }
}
