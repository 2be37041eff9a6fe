/*
 * Represents a 2D affine map as a 3x2 matrix applied to row vectors, so a point (x, y) becomes
 * (x*M11 + y*M21 + M31, x*M12 + y*M22 + M32). Points pick up the translation row M31/M32, while
 * TransformVector leaves it out. Rotate, PreRotate and Translate change the struct in place, so
 * calling them on the readonly Identity or on a copy leaves the original as it was. Multiply
 * composes two maps with left applied first, and every equality member compares the six floats
 * exactly.
 */
using System;
using Microsoft.Xna.Framework;

namespace Geometry
{
    public struct AffineTransform
    {
        /// <summary>
        /// M11..M22 are the linear part; row one (M11, M12) is where the x unit vector lands and
        /// row two (M21, M22) is where y lands.
        /// </summary>
        public float M11;
        public float M12;
        public float M21;
        public float M22;
        /// <summary>
        /// Translation row, added only to points.
        /// </summary>
        public float M31;
        public float M32;

        public static readonly AffineTransform Identity = new AffineTransform(1, 0, 0, 1, 0, 0);

        public AffineTransform(float m11, float m12, float m21, float m22, float m31, float m32)
        {
            this.M11 = m11;
            this.M12 = m12;
            this.M21 = m21;
            this.M22 = m22;
            this.M31 = m31;
            this.M32 = m32;
        }

        public Vector2 GetTranslation()
        {
            return new Vector2(this.M31, this.M32);
        }

        /// <summary>
        /// Gives the same result as Transform, with the point passed by reference. Example: with
        /// M11 = M22 = 2, M31 = 1 and the rest 0, (3, 4) maps to (7, 8).
        /// </summary>
        internal void TransformPoint(ref Vector2 point, out Vector2 result)
        {
            result = new Vector2(point.X * this.M11 + point.Y * this.M21 + this.M31, point.X * this.M12 + point.Y * this.M22 + this.M32);
        }

        /// <summary>
        /// Leaves out M31/M32, so the same map sends (3, 4) to (6, 8); suited to directions and
        /// offsets.
        /// </summary>
        public void TransformVector(ref Vector2 vector, out Vector2 result)
        {
            result = new Vector2(vector.X * this.M11 + vector.Y * this.M21, vector.X * this.M12 + vector.Y * this.M22);
        }

        /// <summary>
        /// Adds to the existing translation, which acts after the linear part, so the offset is not
        /// scaled or rotated.
        /// </summary>
        internal void Translate(float x, float y)
        {
            this.M31 += x;
            this.M32 += y;
        }
        internal void Translate(ref Vector2 offset)
        {
            this.M31 += offset.X;
            this.M32 += offset.Y;
        }

        public static bool operator !=(AffineTransform a, AffineTransform b)
        {
            return !(a.M11 == b.M11 && a.M12 == b.M12 && a.M21 == b.M21 && a.M22 == b.M22 && a.M31 == b.M31 && a.M32 == b.M32);
        }

        /// <summary>
        /// Post-multiplies by the rotation [cos sin; -sin cos], so the rotation acts after the
        /// current map and also turns the translation. Example: identity translated by (5, 0),
        /// rotated by pi/2, ends with a translation of about (0, 5).
        /// </summary>
        public void Rotate(float theta)
        {
            float cos = (float)Math.Cos(theta);
            float sin = (float)Math.Sin(theta);
            // The snapshot is needed because each new value reads fields that earlier lines
            // overwrite.
            AffineTransform original = this;
            this.M11 = original.M11 * cos + original.M12 * -sin;
            this.M12 = original.M11 * sin + original.M12 * cos;
            this.M21 = original.M21 * cos + original.M22 * -sin;
            this.M22 = original.M21 * sin + original.M22 * cos;
            this.M31 = original.M31 * cos + original.M32 * -sin;
            this.M32 = original.M31 * sin + original.M32 * cos;
        }

        /// <summary>
        /// Pre-multiplies by the same rotation, so input is rotated before the current map; M31/M32
        /// stay unchanged.
        /// </summary>
        public void PreRotate(float theta)
        {
            float cos = (float)Math.Cos(theta);
            float sin = (float)Math.Sin(theta);
            AffineTransform original = this;
            this.M11 = cos * original.M11 + sin * original.M21;
            this.M12 = cos * original.M12 + sin * original.M22;
            this.M21 = -sin * original.M11 + cos * original.M21;
            this.M22 = -sin * original.M12 + cos * original.M22;
        }

        /// <summary>
        /// Exact comparison: values that differ only by rounding are unequal, and a NaN in any
        /// field makes the result false.
        /// </summary>
        public static bool operator ==(AffineTransform a, AffineTransform b)
        {
            if (a.M11 == b.M11 && a.M12 == b.M12 && a.M21 == b.M21 && a.M22 == b.M22 && a.M31 == b.M31)
            {
                return a.M32 == b.M32;
            }
            return false;
        }

        public bool Equals(AffineTransform other)
        {
            if (this.M11 == other.M11 && this.M12 == other.M12 && this.M21 == other.M21 && this.M22 == other.M22 && this.M31 == other.M31)
            {
                return this.M32 == other.M32;
            }
            return false;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is AffineTransform))
            {
                return false;
            }
            AffineTransform other = (AffineTransform)obj;
            if (this.M11 == other.M11 && this.M12 == other.M12 && this.M21 == other.M21 && this.M22 == other.M22 && this.M31 == other.M31)
            {
                return this.M32 == other.M32;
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

        /// <summary>
        /// The result maps through left and then right; its translation is left's translation
        /// pushed through right's linear part, plus right's own.
        /// </summary>
        public static AffineTransform Multiply(AffineTransform left, AffineTransform right)
        {
            return new AffineTransform(left.M11 * right.M11 + left.M12 * right.M21, left.M11 * right.M12 + left.M12 * right.M22, left.M21 * right.M11 + left.M22 * right.M21, left.M21 * right.M12 + left.M22 * right.M22, left.M31 * right.M11 + left.M32 * right.M21 + right.M31, left.M31 * right.M12 + left.M32 * right.M22 + right.M32);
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
