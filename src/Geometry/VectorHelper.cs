/*
 * Provides Vector3 constants and small helpers that compute each component directly. Most helpers
 * return a new vector, while RotateZ and Scale overwrite their ref argument. The RandomOnSphere
 * overloads draw points uniformly distributed over a sphere from a caller-supplied Random, so a
 * seeded generator repeats the same sequence of points.
 */
using System;
using Microsoft.Xna.Framework;

namespace Geometry
{
    public static class VectorHelper
    {
        /// <summary>
        /// These are static readonly fields, so they cannot be passed by ref to the ref-taking
        /// helpers below; copy one into a local variable first.
        /// </summary>
        public static readonly Vector3 UnitX = new Vector3(1f, 0f, 0f);

        public static readonly Vector3 UnitY = new Vector3(0f, 1f, 0f);

        public static readonly Vector3 UnitZ = new Vector3(0f, 0f, 1f);

        public static readonly Vector3 One = new Vector3(1f, 1f, 1f);



        /// <summary>
        /// The comparison is exact: -0 counts as zero, but any tiny nonzero component does not.
        /// </summary>
        public static bool IsZero(ref Vector3 v)
        {
            return v.X == 0f && v.Y == 0f && v.Z == 0f;
        }

        public static Vector3 Abs(ref Vector3 v)
        {
            return new Vector3(Math.Abs(v.X), Math.Abs(v.Y), Math.Abs(v.Z));
        }

        /// <summary>
        /// For example, (1, 0, 0) × (0, 1, 0) gives (0·0 − 0·1, 0·0 − 1·0, 1·1 − 0·0) = (0, 0, 1).
        /// </summary>
        public static Vector3 Cross(ref Vector3 a, ref Vector3 b)
        {
            return new Vector3(a.Y*b.Z - a.Z*b.Y, a.Z*b.X - a.X*b.Z, a.X*b.Y - a.Y*b.X);
        }

        public static void Cross(Vector3 a, Vector3 b, out Vector3 result)
        {
            result = new Vector3(a.Y*b.Z - a.Z*b.Y, a.Z*b.X - a.X*b.Z, a.X*b.Y - a.Y*b.X);
        }

        /// <summary>
        /// The angle u is uniform in [0, 2π) and the height v is uniform in [-1, 1). The ring at
        /// height v has radius sqrt(1 − v²), and bands of equal height have equal area, so the
        /// points are uniform over the unit sphere. For example, v = 0.6 gives radius 0.8 and the
        /// point (0.8 cos u, 0.8 sin u, 0.6).
        /// </summary>
        public static void RandomOnSphere(Random random, out Vector3 result)
        {
            var u = (float) (random.NextDouble()*Math.PI*2.0);
            var v = (float) (random.NextDouble()*2.0 - 1.0);
            var sqrtOneMinusVSq = (float) Math.Sqrt(1 - v*v);
            var x = sqrtOneMinusVSq*(float) Math.Cos(u);
            var y = sqrtOneMinusVSq*(float) Math.Sin(u);
            var z = v;

            result = new Vector3(x, y, z);
        }

        public static Vector3 RandomOnSphere(Random random)
        {
            var u = (float) (random.NextDouble()*Math.PI*2.0);
            var v = (float) (random.NextDouble()*2.0 - 1.0);
            var sqrtOneMinusVSq = (float) Math.Sqrt(1 - v*v);
            var x = sqrtOneMinusVSq*(float) Math.Cos(u);
            var y = sqrtOneMinusVSq*(float) Math.Sin(u);
            var z = v;

            return new Vector3(x, y, z);
        }

        /// <summary>
        /// The result is the unit-sphere point multiplied by lengthInSquares, so for a non-negative
        /// value its length equals lengthInSquares. For example, 2 with v = 0.6 gives (1.6 cos u,
        /// 1.6 sin u, 1.2).
        /// </summary>
        public static void RandomOnSphere(Random random, float lengthInSquares, out Vector3 result)
        {
            var u = (float) (random.NextDouble()*Math.PI*2.0);
            var v = (float) (random.NextDouble()*2.0 - 1.0);
            var sqrtOneMinusVSq = lengthInSquares*(float) Math.Sqrt(1 - v*v);
            var x = sqrtOneMinusVSq*(float) Math.Cos(u);
            var y = sqrtOneMinusVSq*(float) Math.Sin(u);
            var z = lengthInSquares*v;

            result = new Vector3(x, y, z);
        }

        public static Vector3 RandomOnSphere(Random random, float lengthInSquares)
        {
            var u = (float) (random.NextDouble()*Math.PI*2.0);
            var v = (float) (random.NextDouble()*2.0 - 1.0);
            var sqrtOneMinusVSq = lengthInSquares*(float) Math.Sqrt(1 - v*v);
            var x = sqrtOneMinusVSq*(float) Math.Cos(u);
            var y = sqrtOneMinusVSq*(float) Math.Sin(u);
            var z = lengthInSquares*v;

            return new Vector3(x, y, z);
        }

        public static Vector3 Negate(ref Vector3 v)
        {
            return new Vector3(-v.X, -v.Y, -v.Z);
        }
        public static Vector3 Negate(Vector3 v)
        {
            return new Vector3(-v.X, -v.Y, -v.Z);
        }

        /// <summary>
        /// Distance takes the square root of this value, so use this method for comparisons to
        /// avoid the square root.
        /// </summary>
        public static float DistanceSquared(ref Vector3 v1, ref Vector3 v2)
        {
            return (v1 - v2).LengthSquared();
        }

        public static float Distance(ref Vector3 v1, ref Vector3 v2)
        {
            return (float) Math.Sqrt(DistanceSquared(ref v1, ref v2));
        }

        /// <summary>
        /// Normalizes a copy, so the caller's ref argument is left unchanged.
        /// </summary>
        public static Vector3 Normalized(ref Vector3 v)
        {
            Vector3 vector = v;
            vector.Normalize();
            return vector;
        }

        /// <summary>
        /// The angle converted by AngleMath2.ToRadians is applied as a negative rotation about Z,
        /// and Z is left unchanged. For example, π/2 turns (1, 0, z) into (0, -1, z).
        /// </summary>
        public static void RotateZ(ref Vector3 v, float angle)
        {
            float angleRadians = AngleMath2.ToRadians(angle);
            float cosAngle = (float)Math.Cos(angleRadians);
            float sinAngle = (float)Math.Sin(angleRadians);

            v = new Vector3(v.X*cosAngle + v.Y*sinAngle, v.Y*cosAngle - v.X*sinAngle, v.Z);
        }

        /// <summary>
        /// Modifies the caller's vector in place rather than returning a new one.
        /// </summary>
        public static void Scale(ref Vector3 v, float scale)
        {
            v.X *= scale;
            v.Y *= scale;
            v.Z *= scale;
        }
    }
}
