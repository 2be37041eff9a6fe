using Microsoft.Xna.Framework;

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
        private const float rotationSpeed = 0.06f;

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

        public static readonly Box<Edge> IdleState = Box<Edge>.Create();
        public static readonly Box<Edge> LockState = Box<Edge>.Create();
        public static readonly Box<Transition2> IdleTransition = Box<Transition2>.Create();
        public static readonly Box<Transition2> AimTransition = Box<Transition2>.Create();
        public static readonly Box<Transition2> FireTransition = Box<Transition2>.Create();
        public static readonly Box<Transition2> LockTransition = Box<Transition2>.Create();
        public static readonly Box<Transition2> UnlockTransition = Box<Transition2>.Create();
        public static readonly Box<Marker> Timer = Box<Marker>.Create();

        public AimInfo state;
        public float smoothing;
        public IVector2Source target;
        public readonly AimTarget aimTarget;

        public AimController(IEntity entity)
        {
            this.aimTarget = new AimTarget();
            entity.AddTransition(new Transition2(IdleState, IdleTransition, new Handler<IEntity>(OnIdle)));
            entity.AddTransition(new Transition2(IdleState, AimTransition, new Handler<IEntity>(OnAim)));
            entity.AddTransition(new Transition2(IdleState, FireTransition, new Handler<IEntity>(OnFire)));
            entity.AddTransition(new Transition2(LockState, LockTransition, new Handler<IEntity>(OnLock)));
            entity.AddTransition(new Transition2(LockState, UnlockTransition, new Handler<IEntity>(OnUnlock)));
        }

        public void Reset()
        {
            this.state.Mode = AimInfo.AimMode.Idle;
            this.state.IsLocked = false;
        }

        void OnIdle(IEntity entity, object data)
        {
            this.state.Mode = AimInfo.AimMode.Idle;
        }

        void OnAim(IEntity entity, object data)
        {
            this.state.Mode = AimInfo.AimMode.Aiming;
        }

        void OnFire(IEntity entity, object data)
        {
            this.state.Mode = AimInfo.AimMode.Firing;
        }

        void OnUnlock(IEntity entity, object data)
        {
            this.state.IsLocked = false;
        }

        void OnLock(IEntity entity, object data)
        {
            this.state.IsLocked = true;
        }

        void LogError(string message)
        {
            Logger.Log("AimController: " + message);
        }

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
            Matrix tmp;
            Matrix.CreateRotationY(rotationAngle, out tmp);
            Matrix mTmp = matrix;
            Matrix.Multiply(ref tmp, ref mTmp, out matrix);
        }
    }
}
