/*
 * Tracks an entity's aim mode and lock flag, and turns that state into a small rotation about the
 * Y axis. The constructor registers five scheduled actions on the entity. Three under IdleState
 * set the mode, and two under LockState set or clear the lock. ApplyRotation reads the mode on
 * each call, so a transition changes the rotation only from the next call onward.
 */
using Microsoft.Xna.Framework;
using Geometry;

namespace Game
{
    public sealed class AimTarget
    {
        public float distance;

        public AimTarget()
        {
        }
    }

    public sealed class AimController
    {
        /// <summary>
        /// Radians per ApplyRotation call, with no frame-time scaling: two Aiming calls turn 0.12
        /// rad, about 6.9 degrees.
        /// </summary>
        private const float rotationSpeed = 0.06f;

        /// <summary>
        /// Its default value, Idle and unlocked, is also the state that Reset restores.
        /// </summary>
        public struct AimInfo
        {
            public AimMode Mode;
            public bool IsLocked;

            public enum AimMode
            {
                Idle = 0,
                Aiming = 1,
                Firing = 2
            }
        }

        public static readonly Id<ActionGroupTag> IdleState = Id<ActionGroupTag>.Create();
        public static readonly Id<ActionGroupTag> LockState = Id<ActionGroupTag>.Create();
        public static readonly Id<ScheduledAction> IdleTransition = Id<ScheduledAction>.Create();
        public static readonly Id<ScheduledAction> AimTransition = Id<ScheduledAction>.Create();
        public static readonly Id<ScheduledAction> FireTransition = Id<ScheduledAction>.Create();
        public static readonly Id<ScheduledAction> LockTransition = Id<ScheduledAction>.Create();
        public static readonly Id<ScheduledAction> UnlockTransition = Id<ScheduledAction>.Create();
        public static readonly Id<ActionMarker> Timer = Id<ActionMarker>.Create();

        public AimInfo state;
        public float smoothing;
        public IVector2Source target;
        public readonly AimTarget aimTarget;

        /// <summary>
        /// Mode changes share the IdleState group and lock changes use the LockState group, so mode
        /// and lock are tracked independently; IsLocked has no effect on ApplyRotation.
        /// </summary>
        public AimController(SceneNode entity)
        {
            this.aimTarget = new AimTarget();
            entity.AddAction(new ScheduledAction(IdleState, IdleTransition, new DataCallback<SceneNode>(OnIdle)));
            entity.AddAction(new ScheduledAction(IdleState, AimTransition, new DataCallback<SceneNode>(OnAim)));
            entity.AddAction(new ScheduledAction(IdleState, FireTransition, new DataCallback<SceneNode>(OnFire)));
            entity.AddAction(new ScheduledAction(LockState, LockTransition, new DataCallback<SceneNode>(OnLock)));
            entity.AddAction(new ScheduledAction(LockState, UnlockTransition, new DataCallback<SceneNode>(OnUnlock)));
        }

        public void Reset()
        {
            this.state.Mode = AimInfo.AimMode.Idle;
            this.state.IsLocked = false;
        }

        void OnIdle(SceneNode entity, object data)
        {
            this.state.Mode = AimInfo.AimMode.Idle;
        }

        void OnAim(SceneNode entity, object data)
        {
            this.state.Mode = AimInfo.AimMode.Aiming;
        }

        void OnFire(SceneNode entity, object data)
        {
            this.state.Mode = AimInfo.AimMode.Firing;
        }

        void OnUnlock(SceneNode entity, object data)
        {
            this.state.IsLocked = false;
        }

        void OnLock(SceneNode entity, object data)
        {
            this.state.IsLocked = true;
        }

        void LogError(string message)
        {
            Logger.Log("AimController: " + message);
        }

        /// <summary>
        /// Idle leaves the matrix untouched. Aiming turns by +rotationSpeed and Firing by
        /// -rotationSpeed, so aiming and firing swing in opposite directions.
        /// </summary>
        public void ApplyRotation(ref Matrix matrix)
        {
            if (this.state.Mode == AimInfo.AimMode.Idle)
            {
                return;
            }
            float rotationAngle;
            if (this.state.Mode == AimInfo.AimMode.Aiming)
            {
                rotationAngle = rotationSpeed;
            }
            else
            {
                rotationAngle = -rotationSpeed;
            }
            Matrix rotation;
            Matrix.CreateRotationY(rotationAngle, out rotation);
            // The copy gives Multiply an input separate from matrix, which is also its out target.
            // Under XNA's row-vector convention, rotation times current turns the object in its
            // local frame before the existing transform applies.
            Matrix current = matrix;
            Matrix.Multiply(ref rotation, ref current, out matrix);
        }
    }
}
