/*
 * Turns an Actor's transform toward a target record on every logic tick. SetTarget stores the
 * record, copies its ranges, sets the aim smoothing and turns tracking on, which registers OnTick
 * in the logic update phase. Each tick evaluates the target's body, predicts an intercept point
 * when projectileSpeed is positive, compares the transform's forward direction with the direction
 * to that point to choose an aim mode, and then applies the aim rotation to the local transform.
 * Release and OnPhaseChanged reset the aim and turn tracking off, and OnPhaseChanged also notifies
 * the change handlers.
 */
namespace Game
{
    using System;
    using Geometry;

    public sealed class VehicleController
    {
        private Binding binding;
        private Actor transform;
        private AimController aim;
        private AgentStateHandler changeHandler;
        private IBattleRecord target;
        private IBattleRecord lastTarget;
        private ZeroBasedRange distanceRange;
        private BoundedRange speedRange;
        private ModedRange alignmentRange;
        private UnboundedRange angularSpeedRange;
        private FloatPair smoothingPair;
        private float projectileSpeed;
        /// <summary>
        /// This mirrors whether OnTick is currently registered. SetTracking acts only when the
        /// value actually changes, so the handler is never added twice or removed when it is
        /// absent.
        /// </summary>
        private bool tracking;
        public FloatRange forwardRange = new FloatRange(0f, 0.002f);
        public FloatRange reverseRange = new FloatRange(-0.002f, 0.002f);

        public VehicleController(Binding binding, SceneManager context, Actor transform, AimController aim)
        {
            this.binding = binding;
            this.transform = transform;
            this.aim = aim;
        }

        /// <summary>
        /// This is the largest absolute cross product that still counts as aligned. With
        /// unit-length vectors, that is about 0.57 degrees either side of forward.
        /// </summary>
        private static float alignmentTolerance = 0.01f;

        /// <summary>
        /// Synchronized locks the instance while the delegate is combined, because += on a delegate
        /// field is a read followed by a write.
        /// </summary>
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
            // Clearing goes through SetTarget(null), which still turns tracking on. OnTick then
            // sets Idle on every tick until Release or a phase change turns tracking off.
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
                // Snapshot fills all five range fields. Only the X of the smoothing pair is used
                // for the aim, and 0 is used when the pair is null.
                this.target.Snapshot(out this.distanceRange, out this.speedRange, out this.alignmentRange, out this.angularSpeedRange, out this.smoothingPair);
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
                    this.binding.AddHandler(UpdateScheduler.UpdatePhase.Logic, new SceneNode.NodeHandler(this.OnTick));
                }
                else
                {
                    // A new delegate over the same method is passed for removal. In .NET,
                    // delegates over the same instance and method compare equal.
                    this.binding.RemoveHandler(UpdateScheduler.UpdatePhase.Logic, new SceneNode.NodeHandler(this.OnTick));
                }
            }
        }

        private void OnTick(SceneNode entity)
        {
            if (this.target != null)
            {
                Body body;
                // A zero interval evaluates the target at the current tick.
                this.target.Evaluate(TickInterval.Zero, out body);
                this.aim.target = body.GetSlot();
                // Both the origin and the forward vector use the X and Z components of the world
                // matrix: row 4 holds the translation, and row 1 is read as forward. Height is
                // ignored.
                Microsoft.Xna.Framework.Vector2 origin = new Microsoft.Xna.Framework.Vector2(this.transform.WorldTransform.M41, this.transform.WorldTransform.M43);
                Microsoft.Xna.Framework.Vector2 aimPoint = body.GetPosition();
                if (this.projectileSpeed > 0f)
                {
                    // When projectileSpeed is 0 or less, the aim point stays at the target's
                    // current position.
                    aimPoint = Vector2Helpers.PredictIntercept(ref origin, this.projectileSpeed, ref aimPoint, ref body.Velocity);
                }
                Microsoft.Xna.Framework.Vector2 offset = aimPoint - origin;
                float distance = offset.Length();
                Microsoft.Xna.Framework.Vector2 forward = new Microsoft.Xna.Framework.Vector2(this.transform.WorldTransform.M11, this.transform.WorldTransform.M13);
                // If the distance is 0, the division gives non-finite components. The condition
                // below tests the distance first, so that case still ends as Idle.
                Microsoft.Xna.Framework.Vector2 direction = offset / distance;
                float alignment = Vector2Helpers.Dot(forward, direction);
                float side = Vector2Helpers.Cross(forward, direction);
                // The aim counts as on target only when the target is ahead and within the
                // tolerance. A target straight behind has negative alignment and side 0, so it is
                // not Idle; because side is not negative, it gets Firing.
                if ((distance == 0f) || ((alignment > 0f) && (Math.Abs(side) <= alignmentTolerance)))
                {
                    this.aim.state.Mode = AimController.AimInfo.AimMode.Idle;
                }
                else
                {
                    bool turnLeft = side < 0f;
                    this.aim.state.Mode = turnLeft ? AimController.AimInfo.AimMode.Aiming : AimController.AimInfo.AimMode.Firing;
                }
            }
            else
            {
                this.aim.state.Mode = AimController.AimInfo.AimMode.Idle;
            }
            // The rotation is applied on every tick, including when the mode is Idle or there is
            // no target.
            this.ApplyAimRotation();
        }

        private void ApplyAimRotation()
        {
            // The local matrix is copied, rotated in place by the aim controller and written back
            // through SetLocalTransform.
            Microsoft.Xna.Framework.Matrix localMatrix = this.transform.LocalTransform;
            this.aim.ApplyRotation(ref localMatrix);
            this.transform.SetLocalTransform(ref localMatrix);
        }
    }
}
