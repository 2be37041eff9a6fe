#region Using Statements

using Microsoft.Xna.Framework;

#endregion

namespace Geometry
{
    /// <summary>
    /// Contains reusable functions.
    /// </summary>
    public static class MathUtility
    {
        /// <summary>
        /// Implements deceleration to stop at the specified target.
        /// </summary>
        /// <param name="current">The current value position.</param>
        /// <param name="target">The target value position.</param>
        /// <param name="deceleration">The declaration value.</param>
        public static float MoveTowards(float current, float target, float deceleration)
        {
            // Steps toward target without passing it. Current 5, target 3, step 0.5 gives 4.5, and
            // from 3.2 the result is 3.
            if (current > target)
            {
                current -= deceleration;
                if (current < target)
                    return target;
            }
            else if (current < target)
            {
                current += deceleration;
                if (current > target)
                    return target;
            }
            return current;
        }

        /// <summary>
        /// Implements deceleration to stop at the specified target within the given bounds.
        /// </summary>
        /// <param name="current">The current value position.</param>
        /// <param name="target">The target value position.</param>
        /// <param name="deceleration">The declaration value.</param>
        /// <param name="min">The minimum bound.</param>
        /// <param name="max">The maximum bound.</param>
        public static float MoveTowards(float current, float target, float deceleration, float min, float max)
        {
            // Steps as above, then clamps. With target 12 and max 10, the result stops at 10 and
            // never reaches target.
            if (current > target)
            {
                current -= deceleration;
                if (current < target)
                    current = target;
            }
            else if (current < target)
            {
                current += deceleration;
                if (current > target)
                    current = target;
            }
            return Clamp(current, min, max);
        }

        /// <summary>
        /// Restricts a value to be within the range 0 to 1.
        /// </summary>
        /// <param name="value">The value to clamp.</param>
        public static float Saturate(float value)
        {
            // NaN fails both comparisons and is returned unchanged. The same holds in
            // ClampBipolar.
            if (value < 0f) return 0;
            if (value > 1f) return 1f;
            return value;
        }

        public static float ClampBipolar(float value)
        {
            if (value < -1f) return -1f;
            else
                if (value > 1f) return 1f;
            return value;
        }
        
        /// <summary>
        /// Restricts an index to the range 0 to length; 0 if length is negative.
        /// </summary>
        /// <param name="index">Index value to clamp</param>
        /// <param name="length">Max integer value to clamp to</param>
        /// <returns>Clamped value for index</returns>
        public static int ClampNonNegative(int index, int length)
        {
            // index is tested before length, so a negative index gives 0 even when length is
            // negative. ClampNonNegative(7, 5) is 5.
            if (index < 0)
                return 0;

            if (length < 0)
                return 0;

            return index > length ? length : index;
        }

        /// <summary>
        /// Restricts an index to the range 0 to length; 0 if length is negative.
        /// </summary>
        /// <param name="index">Index value to clamp</param>
        /// <param name="length">Max float value to clamp to</param>
        /// <returns>Clamped value for index</returns>
        public static float ClampNonNegative(float index, float length)
        {
            if (index < 0f)
                return 0f;

            if (length < 0f)
                return 0f;

            return index > length ? length : index;
        }

        public static int Clamp(int value, int min, int max)
        {
            // min is tested first. If min > max, values below min give min and all others give
            // max: Clamp(5, 10, 0) is 10 and Clamp(15, 10, 0) is 0.
            if (value < min)
                return min;

            return value > max ? max : value;
        }

        public static float Clamp(float value, float min, float max)
        {
            if (value < min)
                return min;

            return value > max ? max : value;
        }
        
        /// <summary>
        /// Performs linear interpolation between two values ignoring extrapolation.
        /// </summary>
        /// <param name="source">Source value.</param>
        /// <param name="destination">Destination value.</param>
        /// <param name="blend">Interpolation factor, limited to the range 0 to 1.</param>
        public static float LerpClamped(float source, float destination, float blend)
        {
            // The ends return the inputs exactly instead of going through Lerp's arithmetic.
            // LerpClamped(2, 6, 0.25) is 3.
            if (blend <= 0)
                return source;
            if (blend >= 1)
                return destination;
            return MathHelper.Lerp(source, destination, blend);
        }
    }
}
