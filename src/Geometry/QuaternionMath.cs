/*
 * Builds a rotation quaternion from three angles in radians by combining the half-angle sine and
 * cosine of each angle.
 */
using System;
using Microsoft.Xna.Framework;

namespace Geometry
{
    public static class QuaternionMath
    {
        public static Quaternion FromEulerAngles(float firstAngle, float secondAngle, float thirdAngle)
        {
            float cosFirst = (float)Math.Cos(firstAngle / 2.0f);
            float sinFirst = (float)Math.Sin(firstAngle / 2.0f);

            float cosSecond = (float)Math.Cos(secondAngle / 2.0f);
            float sinSecond = (float)Math.Sin(secondAngle / 2.0f);

            float cosThird = (float)Math.Cos(thirdAngle / 2.0f);
            float sinThird = (float)Math.Sin(thirdAngle / 2.0f);


            float cosCos = cosFirst * cosSecond;
            float sinSin = sinFirst * sinSecond;

            // Traced with one angle at a time: only firstAngle a gives (0, sin(a/2), 0, cos(a/2)),
            // a turn about Y; only secondAngle yields a Z component, only thirdAngle an X
            // component, and all zeros give the identity (0, 0, 0, 1).
            float w = cosCos * cosThird - sinSin * sinThird;
            float x = cosCos * sinThird + sinSin * cosThird;
            float y = sinFirst * cosSecond * cosThird + cosFirst * sinSecond * sinThird;
            float z = cosFirst * sinSecond * cosThird - sinFirst * cosSecond * sinThird;

            return new Quaternion(x, y, z, w);
        }
    }
}
