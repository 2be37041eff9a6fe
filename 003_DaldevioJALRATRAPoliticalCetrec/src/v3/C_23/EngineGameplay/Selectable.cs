namespace Game
{
    using System;

    public sealed class VehicleController
    {
        private Binding binding;
        private SceneTransform transform;
        private AimController aim;
        private AgentStateHandler changeHandler;
        private IBattleRecord target;
        private IBattleRecord lastTarget;
        private ZeroBasedRange zeroBasedRange;
        private BoundedRange boundedRange;
        private ModedRange modedRange;
        private UnboundedRange unboundedRange;
        private FloatPair smoothingPair;
        private float projectileSpeed;
        private bool tracking;
        public FloatRange forwardRange = new FloatRange(0f, 0.002f);
        public FloatRange reverseRange = new FloatRange(-0.002f, 0.002f);

        public VehicleController(Binding binding, IGameContext context, SceneTransform transform, AimController aim)
        {
            this.binding = binding;
            this.transform = transform;
            this.aim = aim;
        }

        private static float alignmentTolerance = 0.01f;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void AddChangeHandler(AgentStateHandler handler)
        {
            this.changeHandler += handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void RemoveChangeHandler(AgentStateHandler handler)
        {
            this.changeHandler -= handler;
        }

        public void ClearTarget()
        {
            if (this.target != null)
            {
                this.SetTarget(null);
            }
        }

        public void SetTarget(IBattleRecord record)
        {
            this.target = record;
            if (this.target != null)
            {
                this.target.Snapshot(out this.zeroBasedRange, out this.boundedRange, out this.modedRange, out this.unboundedRange, out this.smoothingPair);
                if (this.smoothingPair != null)
                {
                    this.aim.smoothing = this.smoothingPair.X;
                }
                else
                {
                    this.aim.smoothing = 0f;
                }
            }
            this.SetTracking(true);
        }

        public void Release()
        {
            this.aim.Reset();
            this.SetTracking(false);
        }

        private void OnPhaseChanged(Phase phase)
        {
            this.aim.Reset();
            this.SetTracking(false);
            if (this.changeHandler != null)
            {
                this.changeHandler(this.binding, phase);
            }
        }

        private bool IsTracking()
        {
            return this.tracking;
        }

        private void SetTracking(bool value)
        {
            if (this.tracking != value)
            {
                this.tracking = value;
                if (value)
                {
                    this.binding.AddTickListener(new IEntity.TickHandler(this.OnTick));
                }
                else
                {
                    this.binding.RemoveTickListener(new IEntity.TickHandler(this.OnTick));
                }
            }
        }

        private void OnTick(IEntity entity)
        {
            if (this.target != null)
            {
                Body body;
                this.target.Evaluate(IQueryFilter.Create(0u), out body);
                this.aim.target = body.position;
                Microsoft.Xna.Framework.Vector2 origin = new Microsoft.Xna.Framework.Vector2(this.transform.WorldMatrix.M41, this.transform.WorldMatrix.M43);
                Microsoft.Xna.Framework.Vector2 aimPoint = new Microsoft.Xna.Framework.Vector2(body.position.X, body.position.Z);
                if (this.projectileSpeed > 0f)
                {
                    aimPoint = VectorMath.PredictIntercept(ref origin, this.projectileSpeed, ref aimPoint, ref body.velocity);
                }
                Microsoft.Xna.Framework.Vector2 offset = aimPoint - origin;
                float distance = offset.Length();
                Microsoft.Xna.Framework.Vector2 forward = new Microsoft.Xna.Framework.Vector2(this.transform.WorldMatrix.M11, this.transform.WorldMatrix.M13);
                Microsoft.Xna.Framework.Vector2 direction = offset / distance;
                float alignment = VectorMath.Dot(forward, direction);
                float side = VectorMath.Cross(forward, direction);
                if ((alignment > 0f) && (Math.Abs(side) <= alignmentTolerance))
                {
                    this.aim.state.Mode = AimController.AimInfo.AimMode.Idle;
                }
                else
                {
                    bool turnLeft = side < 0f;
                    this.aim.state.Mode = turnLeft ? AimController.AimInfo.AimMode.TurnLeft : AimController.AimInfo.AimMode.TurnRight;
                }
            }
            else
            {
                this.aim.state.Mode = AimController.AimInfo.AimMode.Idle;
            }
            this.ApplyAimRotation();
        }

        private void ApplyAimRotation()
        {
            Microsoft.Xna.Framework.Matrix localMatrix = this.transform.LocalMatrix;
            this.aim.ApplyRotation(ref localMatrix);
            this.transform.SetLocalMatrix(ref localMatrix);
        }
    }
}
