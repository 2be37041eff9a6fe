using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Geometry
{
	/// <summary>
	/// A simple exclusive lock used for both reading and writing.
	/// </summary>
	public sealed class StateLock
	{
		private enum LockState
		{
			Idle = 0,
			Reading = 1,
			Writing = 2,
		}

		private LockState mState;
		private object mLockObject = new object();

		public StateLock()
		{
		}

		/// <summary>
		/// Readers and writers share one monitor, so reads also exclude each other. The wait has no
		/// limit whatever timeOut is, and each Enter needs its Exit on the same thread.
		/// </summary>
		public void EnterWrite(int timeOut)
		{
			System.Threading.Monitor.Enter(mLockObject);
			mState = LockState.Writing;
		}

		public void ExitWrite()
		{
			mState = LockState.Idle;
			System.Threading.Monitor.Exit(mLockObject);
		}

		public void EnterRead(int timeOut)
		{
			System.Threading.Monitor.Enter(mLockObject);
			mState = LockState.Reading;
		}

		public void ExitRead()
		{
			mState = LockState.Idle;
			System.Threading.Monitor.Exit(mLockObject);
		}
	}

	/// <summary>
	/// Helps manage a read lock automatically
	/// </summary>
	public sealed class ReadScope : IDisposable
	{
		private StateLock m_lock;
		public ReadScope(StateLock rwlock)
		{
			m_lock = rwlock;
			m_lock.EnterRead(System.Threading.Timeout.Infinite);
		}

		#region IDisposable Members

		/// <summary>
		/// Dispose only once: a second call finds m_lock null.
		/// </summary>
		public void Dispose()
		{
			m_lock.ExitRead();
			m_lock = null;
		}

		#endregion
	}

	/// <summary>
	/// Helps to manage a write lock automatically.
	/// </summary>
	public sealed class WriteScope : IDisposable
	{
		private StateLock m_lock;
		public WriteScope(StateLock rwlock)
		{
			m_lock = rwlock;
			m_lock.EnterWrite(System.Threading.Timeout.Infinite);
		}

		#region IDisposable Members

		public void Dispose()
		{
			m_lock.ExitWrite();
			m_lock = null;
		}

		#endregion
	}


    /// <summary>
    /// Class used to convert formats
    /// </summary>
    public static class AxisAngleConverter
    {
        /// <summary>
        /// Convert the given quaternion to a axis angle type.
        /// </summary>
        public static void ToAxisAngle(ref Quaternion q, out Vector3 axis, out float angle)
        {
            // W is clamped so rounding past 1 or -1 cannot make Acos return NaN. Example: q
            // (0,0,0.7071,0.7071) gives angle π/2 and axis (0,0,1).
            angle = 2 * (float)Math.Acos(MathHelper.Clamp(q.W, -1f, 1f)); // the angle is twice.
            float sinangle = (float)Math.Sin(angle / 2);
            // For W of 1 or -1 the sine is zero, and the axis is left as zero.
            axis = sinangle == 0 ? Vector3.Zero : new Vector3(q.X / sinangle, q.Y / sinangle, q.Z / sinangle);
        }

        public static Quaternion FromAxisAngle(Vector3 axis, float angle)
        {
            return Quaternion.CreateFromAxisAngle(axis, AngleMath2.ToRadians(angle));
        }

    }
}
