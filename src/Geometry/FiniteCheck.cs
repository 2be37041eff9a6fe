/*
 * Reports whether scalars and XNA math structs hold only finite components, rejecting NaN and both
 * infinities. Each composite overload checks its components in order through the float overload
 * and stops at the first failure, because the checks are joined with &&. A failing scalar creates
 * an ArgumentException and passes it to ReportInvalid, whose body is empty, so callers see only
 * the false result.
 */
using System;
using Microsoft.Xna.Framework;

namespace Geometry
{
    public static class FiniteCheck
    {
        private static void ReportInvalid(Exception exception)
        {
        }



        /// <summary>
        /// Tests at double precision, so a finite double too large for float still passes here.
        /// </summary>
        public static bool IsFinite(double value)
        {
            if (double.IsNaN(value) || double.IsNegativeInfinity(value) || double.IsPositiveInfinity(value))
            {
                ReportInvalid(new ArgumentException());
                return false;
            }

            return true;
        }

        public static bool IsFinite(float value)
        {
            if (float.IsNaN(value) || float.IsNegativeInfinity(value) || float.IsPositiveInfinity(value))
            {
                ReportInvalid(new ArgumentException());
                return false;
            }

            return true;
        }

        public static bool IsFinite(Point point)
        {
            // Point holds integers, and every int converts to a finite float, so this overload
            // returns true for any Point.
            return IsFinite((float)point.X) && IsFinite((float)point.Y);
        }

        public static bool IsFinite(Vector2 vector)
        {
            return IsFinite(vector.X) && IsFinite(vector.Y);
        }

        public static bool IsFinite(Vector3 vector)
        {
            return IsFinite(vector.X) && IsFinite(vector.Y) && IsFinite(vector.Z);
        }

        public static bool IsFinite(Quaternion quaternion)
        {
            return IsFinite(quaternion.W) && IsFinite(quaternion.X) &&
                IsFinite(quaternion.Y) && IsFinite(quaternion.Z);
        }

        public static bool IsFinite(Matrix matrix)
        {
            // All sixteen elements are checked, including the fourth column and the translation
            // row, not just the rotation part.
            return IsFinite(matrix.M11) && IsFinite(matrix.M12) && IsFinite(matrix.M13) && IsFinite(matrix.M14) &&
                IsFinite(matrix.M21) && IsFinite(matrix.M22) && IsFinite(matrix.M23) && IsFinite(matrix.M24) &&
                IsFinite(matrix.M31) && IsFinite(matrix.M32) && IsFinite(matrix.M33) && IsFinite(matrix.M34) &&
                IsFinite(matrix.M41) && IsFinite(matrix.M42) && IsFinite(matrix.M43) && IsFinite(matrix.M44);
        }
    }
}
