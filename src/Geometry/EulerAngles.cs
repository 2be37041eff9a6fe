using Microsoft.Xna.Framework;
using System;

namespace Geometry
{
    /// <summary>
    /// An Euler angle representation of orientation in 3D space.
    /// </summary>
    /// <remarks>
    /// This structure is a value type.
    /// You can compare two EulerAngle instances for equality using <see cref="Equals(object)"/>, <see cref="GetHashCode"/>, and <see cref="op_Equality"/>
    /// </remarks>
    public struct EulerAngles
    {
        #region Public Fields

        /// <summary>
        /// The bank angle, in radians.
        /// </summary>
        public float Roll;

        /// <summary>
        /// The heading angle, in radians.
        /// </summary>
        public float Yaw;

        /// <summary>
        /// The pitch angle, in radians.
        /// </summary>
        public float Pitch;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of <see cref="EulerAngles"/> using the provided angles.
        /// </summary>
        /// <param name="roll">Specifies the bank in radians</param>
        /// <param name="yaw">Specifies the heading in radians</param>
        /// <param name="pitch">Specifies the pitch in radians</param>
        public EulerAngles(float roll, float yaw, float pitch)
        {
            this.Roll = roll;
            this.Yaw = yaw;
            this.Pitch = pitch;
        }

        #endregion

        #region Object

        /// <summary>
        /// Determines whether the specified Object is equal to this instance.
        /// </summary>
        /// <param name="obj">The EulerAngles instance to compare against</param>
        /// <returns>True if they are equal; false otherwise</returns>
        public override bool Equals(Object obj)
        {
            // The GetType check rejects null and boxed values of any other type before the
            // unboxing cast.
            if (obj == null || obj.GetType() != typeof(EulerAngles)) return false;
            EulerAngles angles = (EulerAngles)obj;
            // Components are compared exactly as floats, with no tolerance. A NaN component makes
            // even a value unequal to itself.
            return this.Roll == angles.Roll && this.Yaw == angles.Yaw && this.Pitch == angles.Pitch;
        }

        /// <summary>
        /// Returns the hashcode for this struct
        /// </summary>
        /// <returns>hashcode</returns>
        public override int GetHashCode()
        {
            // This is a weighted sum, so different triples can share a hash. Equal triples always
            // hash the same. For example, (1, 0, 0) hashes as 1.0.
            return (Roll + Math.PI * Yaw + Math.E * Pitch).GetHashCode();
        }

        #endregion

        #region Mutators

        /// <summary>
        /// Converts all angles of this instance from radians to degrees.
        /// </summary>
        internal void ToDegrees()
        {
            // Converts in place; a second call would convert the degrees again.
            Roll = AngleMath2.ToDegrees(Roll);
            Yaw = AngleMath2.ToDegrees(Yaw);
            Pitch = AngleMath2.ToDegrees(Pitch);
        }

        #endregion

        #region Operator

        /// <summary>
        /// Determines whether the specified <see cref="EulerAngles"/> are equal.
        /// </summary>
        /// <param name="a">The first instance of EulerAngles.</param>
        /// <param name="b">The second instance of EulerAngles.</param>
        /// <returns>True if a and b are the same; false otherwise.</returns>
        public static bool operator ==(EulerAngles a, EulerAngles b)
        {
            return a.Roll == b.Roll && a.Yaw == b.Yaw && a.Pitch == b.Pitch;
        }

        /// <summary>
        /// Determines whether the specified <see cref="EulerAngles"/> are not equal.
        /// </summary>
        /// <param name="a">The first instance of EulerAngles.</param>
        /// <param name="b">The second instance of EulerAngles.</param>
        /// <returns>True if a and b are different; false otherwise.</returns>
        public static bool operator !=(EulerAngles a, EulerAngles b)
        {
            // Written independently of ==, so both must be changed together.
            return a.Roll != b.Roll || a.Yaw != b.Yaw || a.Pitch != b.Pitch;
        }

        /// <summary>
        /// Creates <see cref="EulerAngles"/> in radians from the given Quaternion.
        /// </summary>
        /// <param name="quaternion">A Quaternion instance</param>
        /// <returns>The angles in radians.</returns>
        public static EulerAngles FromQuaternion(ref Quaternion quaternion)
        {
            float heading, pitch, bank;
            // For a unit quaternion, test is half the sine of the pitch. That is why 2 * test is
            // passed to Asin below.
            float test = quaternion.X * quaternion.Y + quaternion.Z * quaternion.W;
            // Above 0.499, pitch is within about 3.6 degrees of 90, where heading and bank cannot
            // be separated. Bank is set to 0, and heading takes the whole rotation about the
            // vertical.
            if (test > 0.499f)
            {
                heading = 2 * (float)Math.Atan2(quaternion.X, quaternion.W);
                pitch = MathHelper.PiOver2;
                bank = 0;
            }
            else if (test < -0.499f)
            {
                heading = -2 * (float)Math.Atan2(quaternion.X, quaternion.W);
                pitch = -MathHelper.PiOver2;
                bank = 0;
            }
            else
            {
                float sqrx = quaternion.X * quaternion.X;
                float sqry = quaternion.Y * quaternion.Y;
                float sqrz = quaternion.Z * quaternion.Z;
                heading = (float)Math.Atan2(2 * quaternion.Y * quaternion.W - 2 * quaternion.X * quaternion.Z,
                    1 - 2 * sqry - 2 * sqrz);
                // Asin returns values only in [-pi/2, pi/2].
                pitch = (float)Math.Asin(2 * test);
                bank = (float)Math.Atan2(2 * quaternion.X * quaternion.W - 2 * quaternion.Y * quaternion.Z,
                    1 - 2 * sqrx - 2 * sqrz);
            }
            // The constructor takes roll first, so bank is passed in that position.
            return new EulerAngles(bank, heading, pitch);
        }

        /// <summary>
        /// Creates <see cref="EulerAngles"/> in degrees from the given Quaternion.
        /// </summary>
        /// <param name="quaternion">A Quaternion instance.</param>
        /// <returns>The angles in degrees.</returns>
        public static EulerAngles FromQuaternionInDegrees(ref Quaternion quaternion)
        {
            // The quaternion is passed by ref to avoid a copy. It is only read, never changed.
            EulerAngles result = FromQuaternion(ref quaternion);
            result.ToDegrees();
            return result;
        }

        /// <summary>
        /// Returns a string that represents the current EulerAngles.
        /// </summary>
        /// <returns>The String representing this EulerAngles</returns>
        public override string ToString()
        {
            // Float formatting follows the current culture.
            return Roll + ", " + Yaw + ", " + Pitch;
        }

        #endregion
    }
}
