/*
 * A mutable float interval with clamping, position tests, interpolation and bounded stepping; Min
 * and Max are public fields and nothing enforces Min <= Max.
 */
using System;
using Microsoft.Xna.Framework;

namespace Geometry
{
    public class FloatRange : IEquatable<FloatRange>
    {
        public enum RangePosition
        {
            Below = 0x0,
            Within = 0x1,
            Above = 0x2
        }

        public float Min;
        public float Max;
        public FloatRange() { }

        public FloatRange(float min, float max)
        {
            Min = min;
            Max = max;
        }

        public float Clamp(float value) => value < Min
                    ? Min
                    : (value > Max ? Max : value);

        /// <summary>
        /// Both ends are inclusive: for 0..10, values 0 and 10 are contained and 10.5 is not.
        /// </summary>
        public bool Contains(float value) => value < Min ? false : value <= Max;

        public RangePosition GetPosition(float value) => value < Min
                    ? RangePosition.Below
                    : (value > Max ? RangePosition.Above : RangePosition.Within);

        /// <summary>
        /// Unlike GetPosition, a value equal to a bound counts as outside: for 0..10, value 10 is
        /// Within for GetPosition but Above here, and 0 is Below here.
        /// </summary>
        public RangePosition GetPositionInclusive(float value) => value <= Min
                    ? RangePosition.Below
                    : (value >= Max ? RangePosition.Above : RangePosition.Within);

        public float DistanceTo(float value) => value < Min ? Min - value
                    : (value > Max ? value - Max : 0.0f);

        public float GetSpan() => Max - Min;

        /// <summary>
        /// The amount is clamped to 0..1 first; for 2..6, amount 0.25 gives 2 + 4 * 0.25 = 3, and
        /// 1.5 gives 6.
        /// </summary>
        public float Lerp(float amount) => amount < 0.0f ? Min :
                    (amount > 1 ? Max : Min + GetSpan() * amount);

        /// <summary>
        /// The result is not clamped: for 2..6, value 8 gives 1.5 and value 0 gives -0.5.
        /// </summary>
        public float InverseLerp(float value) => (value - Min) / (Max - Min);

        public bool Equals(FloatRange other) => Min == other.Min
                   && Max == other.Max;

        /// <summary>
        /// Moves by at most step without passing the target, then clamps into the range; for 0..10,
        /// current 2, target 5, step 4 goes to 6, is cut back to 5, and repeated calls toward a
        /// target of 20 stop at 10.
        /// </summary>
        public float MoveTowards(float current, float target, float step)
        {
            if(current > target)
            {
                current -= step;
                if(current < target)
                    current = target;
            }
            else if(current < target)
            {
                current += step;
                if(current > target)
                    current = target;
            }
            return Clamp(current);
        }
    }
}
