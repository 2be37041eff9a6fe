using System;
using Microsoft.Xna.Framework;

namespace Geometry
{
    public struct AffineTransform
    {
        public float M11;
        public float M12;
        public float M21;
        public float M22;
        public float M31;
        public float M32;

        public static readonly AffineTransform Identity = new AffineTransform(1, 0, 0, 1, 0, 0);

        public AffineTransform(float a, float b, float e, float i, float j, float k)
        {
            this.M11 = a;
            this.M12 = b;
            this.M21 = e;
            this.M22 = i;
            this.M31 = j;
            this.M32 = k;
        }

        public Vector2 GetTranslation()
        {
            return new Vector2(this.M31, this.M32);
        }

        internal void TransformPoint(ref Vector2 a, out Vector2 b)
        {
            b = new Vector2(a.X * this.M11 + a.Y * this.M21 + this.M31, a.X * this.M12 + a.Y * this.M22 + this.M32);
        }

        public void TransformVector(ref Vector2 a, out Vector2 b)
        {
            b = new Vector2(a.X * this.M11 + a.Y * this.M21, a.X * this.M12 + a.Y * this.M22);
        }

        internal void Translate(float a, float b)
        {
            this.M31 += a;
            this.M32 += b;
        }
        internal void Translate(ref Vector2 a)
        {
            this.M31 += a.X;
            this.M32 += a.Y;
        }

        public static bool operator !=(AffineTransform a, AffineTransform b)
        {
            return !(a.M11 == b.M11 && a.M12 == b.M12 && a.M21 == b.M21 && a.M22 == b.M22 && a.M31 == b.M31 && a.M32 == b.M32);
        }

        public void Rotate(float theta)
        {
            float num = (float)Math.Cos((double)theta);
            float num2 = (float)Math.Sin((double)theta);
            AffineTransform cat0 = this;
            this.M11 = cat0.M11 * num + cat0.M12 * -num2;
            this.M12 = cat0.M11 * num2 + cat0.M12 * num;
            this.M21 = cat0.M21 * num + cat0.M22 * -num2;
            this.M22 = cat0.M21 * num2 + cat0.M22 * num;
            this.M31 = cat0.M31 * num + cat0.M32 * -num2;
            this.M32 = cat0.M31 * num2 + cat0.M32 * num;
        }

        public void PreRotate(float theta)
        {
            float num = (float)Math.Cos((double)theta);
            float num2 = (float)Math.Sin((double)theta);
            AffineTransform cat = this;
            this.M11 = num * cat.M11 + num2 * cat.M21;
            this.M12 = num * cat.M12 + num2 * cat.M22;
            this.M21 = -num2 * cat.M11 + num * cat.M21;
            this.M22 = -num2 * cat.M12 + num * cat.M22;
        }

        public static bool operator ==(AffineTransform a, AffineTransform b)
        {
            if (a.M11 == b.M11 && a.M12 == b.M12 && a.M21 == b.M21 && a.M22 == b.M22 && a.M31 == b.M31)
            {
                return a.M32 == b.M32;
            }
            return false;
        }

        public bool Equals2(AffineTransform a)
        {
            if (this.M11 == a.M11 && this.M12 == a.M12 && this.M21 == a.M21 && this.M22 == a.M22 && this.M31 == a.M31)
            {
                return this.M32 == a.M32;
            }
            return false;
        }

        public override bool Equals(object o)
        {
            if (!(o is AffineTransform))
            {
                return false;
            }
            AffineTransform mat = (AffineTransform)o;
            if (this.M11 == mat.M11 && this.M12 == mat.M12 && this.M21 == mat.M21 && this.M22 == mat.M22 && this.M31 == mat.M31)
            {
                return this.M32 == mat.M32;
            }
            return false;
        }

        public static bool AreEqual(AffineTransform a, AffineTransform b)
        {
            if (a.M11 == b.M11 && a.M12 == b.M12 && a.M21 == b.M21 && a.M22 == b.M22 && a.M31 == b.M31)
            {
                return a.M32 == b.M32;
            }
            return false;
        }

        public static AffineTransform Multiply(AffineTransform left, AffineTransform right)
        {
            AffineTransform cat = new AffineTransform(left.M11 * right.M11 + left.M12 * right.M21, left.M11 * right.M12 + left.M12 * right.M22, left.M21 * right.M11 + left.M22 * right.M21, left.M21 * right.M12 + left.M22 * right.M22, left.M31 * right.M11 + left.M32 * right.M21 + right.M31, left.M31 * right.M12 + left.M32 * right.M22 + right.M32);
            return cat;
        }

        public override string ToString()
        {
            return this.M11.ToString() + ", " + this.M12.ToString() + ", " + this.M21.ToString() + ", " + this.M22.ToString() + ", " + this.M31.ToString() + ", " + this.M32.ToString();
        }

        public Vector2 Transform(Vector2 point)
        {
            return new Vector2(point.X * this.M11 + point.Y * this.M21 + this.M31, point.X * this.M12 + point.Y * this.M22 + this.M32);
        }
    }
}
