/*
 * Pairs a position with a single scale value and treats them as a sphere's center and radius.
 * Transforms move the center as a point and rescale the radius, and ToPosition2D turns the sphere
 * into a box in XY. Equality is exact per component, while IsApproximatelyEqual compares with
 * separate position and radius tolerances. Static overloads apply the same transform and
 * comparison to XNA BoundingSphere values. An infinite Scale stays infinite under every transform.
 */
using System;
using Microsoft.Xna.Framework;
using Daldevio.Engine.Geometry3D;

namespace Geometry
{
    public struct PositionScale
    {
        public Vector3 Position;
        public float Scale;

        public PositionScale(Vector3 center, float radius)
        {
            this.Position = center;
            this.Scale = radius;
        }

        public override bool Equals(object obj)
        {
            // Only a boxed PositionScale can be equal, and its fields are compared exactly, with
            // no tolerance.
            if (obj == null || obj.GetType() != typeof(PositionScale))
            {
                return false;
            }

            PositionScale sphere = (PositionScale)obj;
            return Position == sphere.Position &&
                   Scale == sphere.Scale;
        }

        public override int GetHashCode()
        {
            // The four values are combined into one double with weights π, e and 1/π and that
            // double is hashed, so different values can share a hash.
            return (Position.X
                 + Math.PI * Position.Y
                 + Math.E * Position.Z
                 + Scale / Math.PI).GetHashCode();
        }

        /// <summary>
        /// This is an exact comparison, so a NaN in any field makes == false and != true, even when
        /// a value is compared with itself.
        /// </summary>
        public static bool operator == (PositionScale a, PositionScale b)
        {
            return a.Position == b.Position &&
                   a.Scale == b.Scale;
        }

        public static bool operator != (PositionScale a, PositionScale b)
        {
            return a.Position != b.Position ||
                   a.Scale != b.Scale;
        }

        public PositionScale Transformed(Matrix matrix)
        {
            // The center is moved with translation. The radius uses Vector3.TransformNormal on
            // (Scale, 0, 0), which ignores translation and reads only the first row of the 3x3, so
            // scale along Y or Z alone is not reflected. Example: Scale 2 under a uniform scale of
            // 3 gives (6, 0, 0) and a radius of 6.
            Vector3 center = Vector3.Transform(Position, matrix);
            // An infinite radius is returned directly because pushing it through TransformNormal
            // gives NaN wherever infinity meets a zero entry.
            if (float.IsPositiveInfinity(Scale))
            {
                return new PositionScale(center, float.PositiveInfinity);
            }

            Vector3 scalingVector = new Vector3(Scale, 0, 0);
            Vector3 resultingVector;
            Vector3.TransformNormal(ref scalingVector, ref matrix, out resultingVector);
            float radius = resultingVector.Length();

            return new PositionScale(center, radius);
        }

        /// <summary>
        /// Updates this value in place, using the same steps as Transformed.
        /// </summary>
        public void Transform(ref Matrix matrix)
        {
            Position = Vector3.Transform(Position, matrix);

            if (float.IsPositiveInfinity(Scale))
            {
                Scale = float.PositiveInfinity;
                return;
            }

            Vector3 scalingVector = new Vector3(Scale, 0, 0);
            Vector3 resultingVector ;
            Vector3.TransformNormal(ref scalingVector, ref matrix, out resultingVector);
            // Unlike the other transforms, this one divides the radius by M44. For matrices with
            // M44 = 1 the results agree, while M44 = 0 gives an infinite or NaN Scale.
            Scale = resultingVector.Length() / matrix.M44;
        }

        /// <summary>
        /// Gives the same result as Transformed, but writes to an out parameter and takes the
        /// matrix by ref.
        /// </summary>
        public void Transform(ref Matrix matrix, out PositionScale resultingSphere)
        {
            Vector3 center;
            Vector3.Transform(ref Position, ref matrix, out center);
            if (float.IsPositiveInfinity(Scale))
            {
                resultingSphere = new PositionScale(center, float.PositiveInfinity);
                return;
            }
            Vector3 scalingVector = new Vector3(Scale, 0, 0);
            Vector3 resultingVector;
            Vector3.TransformNormal(ref scalingVector, ref matrix, out resultingVector);
            float radius = resultingVector.Length();

            resultingSphere = new PositionScale(center, radius);
        }

        /// <summary>
        /// Applies the same algorithm to an XNA BoundingSphere, so both types transform alike.
        /// </summary>
        public static void Transform(ref BoundingSphere inputSphere, ref Matrix matrix, out BoundingSphere outputSphere)
        {
            Vector3 center;
            Vector3.Transform(ref inputSphere.Center, ref matrix, out center);
            if (float.IsPositiveInfinity(inputSphere.Radius))
            {
                outputSphere = new BoundingSphere(center, float.PositiveInfinity);
                return;
            }
            Vector3 scalingVector = new Vector3(inputSphere.Radius, 0, 0);
            Vector3 resultingVector ;
            Vector3.TransformNormal(ref scalingVector, ref matrix, out resultingVector);
            float radius = resultingVector.Length();

            outputSphere = new BoundingSphere(center, radius );
        }

        public AABox2 ToPosition2D()
        {
            // The Z component of the position is discarded.
            return AABox2.FromCenterAndUniformExtents(new Vector2(Position.X, Position.Y), Scale);
        }

        /// <summary>
        /// Tolerances are inclusive and checked per axis, so the centers may be up to
        /// linearTolerance apart on each of X, Y and Z, a diagonal distance of about 1.73 times
        /// that value. Differences are computed in float and compared as double, and the check
        /// returns at the first failure. A NaN difference passes, because any comparison with NaN
        /// is false.
        /// </summary>
        public bool IsApproximatelyEqual(ref PositionScale s, double linearTolerance, double radiusTolerance)
        {
            // check the scale
            if (Math.Abs(Scale - s.Scale) > radiusTolerance)
            {
                return false;
            }

            // check the linear distance
            if (Math.Abs(Position.X - s.Position.X) > linearTolerance)
            {
                return false;
            }
            if (Math.Abs(Position.Y - s.Position.Y) > linearTolerance)
            {
                return false;
            }
            if (Math.Abs(Position.Z - s.Position.Z) > linearTolerance)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Applies the same per-axis and radius rules to XNA BoundingSphere values.
        /// </summary>
        public static bool IsApproximatelyEqual(ref BoundingSphere a, ref BoundingSphere b, double linearTolerance, double radiusTolerance)
        {
            // check the radius
            if (Math.Abs(b.Radius - a.Radius) > radiusTolerance)
            {
                return false;
            }

            // check the linear distance
            if (Math.Abs(b.Center.X - a.Center.X) > linearTolerance)
            {
                return false;
            }
            if (Math.Abs(b.Center.Y - a.Center.Y) > linearTolerance)
            {
                return false;
            }
            if (Math.Abs(b.Center.Z - a.Center.Z) > linearTolerance)
            {
                return false;
            }

            return true;
        }
    }
}
