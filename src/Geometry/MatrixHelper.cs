/*
 * Builds, converts and compares XNA matrices, which use row vectors: the first three rows hold the
 * X, Y and Z axes and the fourth row holds the translation. The helpers normalize the axis rows,
 * embed a 2D AffineTransform into the XY or XZ plane and read it back, and build orthographic and
 * perspective projections that map view depth -near..-far to 0..1. They also compare two matrices
 * with separate rotation and translation tolerances and build a camera frame from an eye, a target
 * and an up vector. All methods are stateless, and most return their result through out
 * parameters.
 */
using System;
using Microsoft.Xna.Framework;
using Daldevio.Engine.Geometry3D;

namespace Geometry
{
    public static class MatrixHelper
    {
        /// <summary>
        /// Matrix normalization is to adjust the matrix to remove the scaling part.
        /// </summary>
        public static void NormalizeRows(ref Matrix m)
        {
            // normalize each axis
            var len = 1 / (float)Math.Sqrt(m.M11 * m.M11 + m.M12 * m.M12 + m.M13 * m.M13);
            // Each of the upper three rows is scaled to unit length independently, which removes
            // per-axis scale but does not make the rows perpendicular. A zero-length row gives
            // infinite or NaN entries. Translation and the fourth column are left as they are,
            // except M44, which is set to 1.
            m.M11 *= len;
            m.M12 *= len;
            m.M13 *= len;

            len = 1 / (float)Math.Sqrt(m.M21 * m.M21 + m.M22 * m.M22 + m.M23 * m.M23);
            m.M21 *= len;
            m.M22 *= len;
            m.M23 *= len;

            len = 1 / (float)Math.Sqrt(m.M31 * m.M31 + m.M32 * m.M32 + m.M33 * m.M33);
            m.M31 *= len;
            m.M32 *= len;
            m.M33 *= len;

            m.M44 = 1;
        }

        public static void TransformAlongZ(Matrix mat, float factor, out Vector3 axisOut)
        {
            // The point (0, 0, factor) is transformed with translation, so axisOut = factor *
            // (M31, M32, M33) + (M41, M42, M43).
            Vector3 sourceAxis = new Vector3(0, 0, factor);
            Vector3.Transform(ref sourceAxis, ref mat, out axisOut);
        }

        public static void CreateFromXZ(
            ref AffineTransform transform,
            out Matrix matOut)
        {
            // The transform's M11/M12 become the X and Z entries of the X row, M21/M22 those of
            // the Z row, and M31/M32 the X and Z translation. The Y row stays (0, 1, 0) and the Y
            // translation is 0.
            matOut = new Matrix(
                transform.M11, 0, transform.M12, 0,
                0, 1, 0, 0,
                transform.M21, 0, transform.M22, 0,
                transform.M31, 0, transform.M32, 1);
        }

        public static void CreateFromXY(
            ref AffineTransform transform,
            out Matrix matOut)
        {
            // This uses the same layout in the XY plane: the 2D rows fill the X and Y rows and the
            // Z row stays (0, 0, 1).
            matOut = new Matrix(
                    transform.M11, transform.M12, 0, 0,
                    transform.M21, transform.M22, 0, 0,
                    0, 0, 1, 0,
                    transform.M31, transform.M32, 0, 1);
        }

        public static void ExtractXZ(
            ref Matrix mat,
            out AffineTransform transformOut)
        {
            // Reads back the entries that CreateFromXZ writes. Y-related entries and any rotation
            // out of the XZ plane are dropped.
            transformOut = new AffineTransform(
                mat.M11, mat.M13,
                mat.M31, mat.M33,
                mat.M41, mat.M43);
        }

        public static void ExtractXY(
            ref Matrix mat,
            out AffineTransform transformOut)
        {
            // Counterpart of CreateFromXY; all Z-related entries are dropped.
            transformOut = new AffineTransform(
                mat.M11, mat.M12,
                mat.M21, mat.M22,
                mat.M41, mat.M42);
        }

        public static void CreateOrthographic(
            out Matrix matOut,
            float width,
            float zNearPlane,
            float zFarPlane,
            float aspectRatio)
        {
            // Width is given and height is derived from it, so aspectRatio is width over height.
            // Depth maps view-space z = -near to 0 and z = -far to 1. With near 1 and far 11,
            // depthScale = depthOffset = -0.1, so z = -11 gives 1.1 - 0.1 = 1.
            float height = width / aspectRatio;
            float depthScale = 1 / (zNearPlane - zFarPlane);
            float depthOffset = zNearPlane * depthScale;

            matOut = new Matrix(
                2 / width, 0, 0, 0,
                0, 2 / height, 0, 0,
                0, 0, depthScale, 0,
                0, 0, depthOffset, 1);
        }

        public static void CreatePerspectiveFieldOfView(
            out Matrix matOut,
            float fieldOfView,
            float zNearPlane,
            float zFarPlane,
            float aspectRatio)
        {
            // The field of view here is horizontal: xScale comes from it and yScale is xScale
            // times aspectRatio. For an infinite far plane, depthScale is -1, the limit of far /
            // (near - far). With near 1 and far 100, depthScale = depthOffset ≈ -1.0101. Then z =
            // -100 gives 100 with w = 100, so depth 1 after the divide, while z = -1 gives 0.
            float xScale = 1 / (float)Math.Tan(fieldOfView * 0.5f);
            float yScale = aspectRatio * xScale;
            float depthScale = zFarPlane == float.PositiveInfinity ? -1 : zFarPlane / (zNearPlane - zFarPlane);
            float depthOffset = zNearPlane * depthScale;

            // The derived factors are passed to Guard.RequireFinite before the matrix is built; a
            // zero field of view, for instance, makes xScale infinite.
            Guard.RequireFinite(xScale);
            Guard.RequireFinite(yScale);
            Guard.RequireFinite(depthScale);

            matOut = new Matrix(
                xScale, 0, 0, 0,
                0, yScale, 0, 0,
                0, 0, depthScale, -1,
                0, 0, depthOffset, 0);
        }

        public static bool AreNearlyEqual(
            ref Matrix a,
            ref Matrix b,
            float rotationTolerance,
            float translationTolerance)
        {
            // Only the translation row and the upper 3x3 are compared, so M14, M24, M34 and M44
            // are ignored. The chain stops at the first entry that is out of tolerance.
            return IsWithin(a.M41 - b.M41, translationTolerance)
                && IsWithin(a.M42 - b.M42, translationTolerance)
                && IsWithin(a.M43 - b.M43, translationTolerance)
                && IsWithin(a.M11 - b.M11, rotationTolerance)
                && IsWithin(a.M12 - b.M12, rotationTolerance)
                && IsWithin(a.M13 - b.M13, rotationTolerance)
                && IsWithin(a.M21 - b.M21, rotationTolerance)
                && IsWithin(a.M22 - b.M22, rotationTolerance)
                && IsWithin(a.M23 - b.M23, rotationTolerance)
                && IsWithin(a.M31 - b.M31, rotationTolerance)
                && IsWithin(a.M32 - b.M32, rotationTolerance)
                && IsWithin(a.M33 - b.M33, rotationTolerance);
        }

        private static bool IsWithin(float difference, float tolerance)
        {
            // Bounds are inclusive. Because of the negated comparisons, a NaN difference, for
            // which both comparisons are false, counts as within tolerance.
            return !(difference < -tolerance) && !(difference > tolerance);
        }

        public static void CreateLookAt (
            ref Vector3 eyePoint, 
            ref Vector3 targetPoint,
            ref Vector3 upVec,
            out Matrix matOut)
        {
            // Eye and target must differ, and up must not be parallel to the sight line; otherwise
            // a zero vector is normalized and the frame gets non-finite entries.
            Vector3 SightDirection = targetPoint - eyePoint;
            SightDirection.Normalize();

            Vector3 Right = VectorHelper.Cross(ref upVec, ref SightDirection);
            Right.Normalize();
        
            Vector3 Up = VectorHelper.Cross(ref SightDirection, ref Right);

            // The rows are Right, Up and the sight direction, with the eye as translation. This
            // places a frame in the world with +Z pointing from eye toward target, rather than
            // producing a world-to-view matrix like Matrix.CreateLookAt.
            matOut = new Matrix(
                Right.X,
                Right.Y,
                Right.Z,
                0,
                Up.X,
                Up.Y,
                Up.Z,
                0,
                SightDirection.X,
                SightDirection.Y,
                SightDirection.Z,
                0,
                eyePoint.X,
                eyePoint.Y , 
                eyePoint.Z,
                1);
        }

    }
}
