/*
 * Declares a set of game interfaces and two small enums, plus a controller that turns pressed and
 * released input actions into steering flags, and those flags into force, impulse and torque. The
 * controller's constructor registers ten scheduled actions on a scene node, each tied to a handler
 * that sets or clears fields of Flags. Update passes the shared SteeringParams fields by reference
 * into ComputeThrust. ComputeThrust reads the body's power, position, velocity and facing plus
 * Destination's position, sets the body's damping and writes to those fields. Braking overrides
 * everything else, and seeking replaces forward and reverse thrust while turning stays in effect.
 */
using Geometry;

namespace Game
{
    public interface INamed
    {
        /// <summary>
        /// Members marked SpecialName are ordinary methods carrying the runtime's special-name
        /// flag, so callers still invoke them with parentheses.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName()]
        string Name();
    }

    public interface IOrderable
    {
        bool IsBefore(IOrderable other);
        bool IsAfter(IOrderable other);
    }

    public interface IItemSource : IDescribable
    {
        [System.Runtime.CompilerServices.SpecialName()]
        System.Collections.Generic.IEnumerable<IAttack> Items();
    }

    public delegate void UnitCallback(Binding unit);

    internal interface ITimeTracker
    {
        [System.Runtime.CompilerServices.SpecialName()]
        System.DateTime Timestamp();
        [System.Runtime.CompilerServices.SpecialName()]
        void Timestamp(System.DateTime value);
        [System.Runtime.CompilerServices.SpecialName()]
        double Elapsed();
        void Schedule(string name, System.TimeSpan delay);
        [System.Runtime.CompilerServices.SpecialName()]
        bool IsPaused();
        [System.Runtime.CompilerServices.SpecialName()]
        void IsPaused(bool value);
        [System.Runtime.CompilerServices.SpecialName()]
        double Rate();
        [System.Runtime.CompilerServices.SpecialName()]
        void Interval(double value);
        [System.Runtime.CompilerServices.SpecialName()]
        AssetRecord Clock();
        [System.Runtime.CompilerServices.SpecialName()]
        void Policy(AssetRecord value);
        void Reset();
        void Tick();
    }

    internal interface IUnitCollection
    {
        bool Contains(Microsoft.Xna.Framework.Vector2 point);
        bool Contains(Binding unit);
        void AddRange(Microsoft.Xna.Framework.Vector2[] points);
        void AddRange(UnitList units);
    }

    internal interface IMotionState
    {
        void Begin();
        void Halt();
        [System.Runtime.CompilerServices.SpecialName()]
        double Speed();
        [System.Runtime.CompilerServices.SpecialName()]
        void Speed(double value);
        [System.Runtime.CompilerServices.SpecialName()]
        double Heading();
        [System.Runtime.CompilerServices.SpecialName()]
        void Acceleration(double value);
        [System.Runtime.CompilerServices.SpecialName()]
        double Mass();
        [System.Runtime.CompilerServices.SpecialName()]
        void Damping(double value);
    }

    public enum ThrustState : int
    {
        Off = 0,
        On = 1,
    }

    public interface IDescribable
    {
        [System.Runtime.CompilerServices.SpecialName()]
        AbilityKind Category();
        [System.Runtime.CompilerServices.SpecialName()]
        string Label();
    }

    /// <summary>
    /// Intensity argument taken by IThrustHost.ApplyThrust and AdjustThrust, with the underlying
    /// values running 0 to 2 in name order.
    /// </summary>
    public enum ThrustLevel : int
    {
        None = 0,
        Low = 1,
        High = 2,
    }

    public interface IActivatable
    {
        IRenderable Status
        {
            get;
        }

        [System.Runtime.CompilerServices.SpecialName()]
        bool IsEnabled();
    }

    public interface IUnitSource
    {
        [System.Runtime.CompilerServices.SpecialName()]
        IObjectPool<Binding> Primary();
        [System.Runtime.CompilerServices.SpecialName()]
        System.Collections.Generic.IEnumerable<IAttackResolver> Entries();
    }

    public interface IThrustHost
    {
        [System.Runtime.CompilerServices.SpecialName()]
        ICaster Anchor();
        void ApplyThrust(Binding unit, IVector2Source target, ThrustLevel level, Switch toggle);
        void AdjustThrust(Binding unit, ObservedTargetList targets, ThrustLevel level);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        [System.Runtime.CompilerServices.SpecialName()]
        void RemoveFinished(UnitTargetHandler handler);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        [System.Runtime.CompilerServices.SpecialName()]
        void AddFinished(UnitTargetHandler handler);
        void Link(Binding source, Binding target);
        void Unlink(Binding source, Binding target);
    }

    public sealed class ThrustController
    {
        /// <summary>
        /// Input state read by ComputeThrust. The press handlers keep Forward and Reverse mutually
        /// exclusive, and Left and Right likewise, but Flags is public, so any combination can
        /// still be set directly.
        /// </summary>
        public struct ThrustFlags
        {
            public bool Forward;
            public bool Reverse;
            public bool Left;
            public bool Right;
            public bool Brake;
            public bool Seeking;
        }

        public ThrustController.ThrustFlags Flags;
        public Dimensions Engine;
        public float Gain;
        /// <summary>
        /// Target whose position ComputeThrust reads on every call that is not braking, because the
        /// alignment test uses the offset to it even when not seeking.
        /// </summary>
        public IVector2Source Destination;
        private IRenderer body;
        /// <summary>
        /// Update passes this object's Force, Impulse and Torque fields to ComputeThrust by
        /// reference, so results land directly in it.
        /// </summary>
        public readonly SteeringParams Input;
        public ThrustController(SceneNode entity, ref Dimensions engine, IRenderer body, SteeringParams input)
        {
            this.Engine = engine;
            this.body = body;
            this.Input = input;
            // Each registration pairs a group id with an action id and a handler. Forward, Reverse
            // and the single ForwardReleased share ForwardInput, so one release clears both
            // directions.
            entity.AddAction(new ScheduledAction(BrakeInput, BrakePressed, new DataCallback<SceneNode>(this.OnBrakePressed)));
            entity.AddAction(new ScheduledAction(BrakeInput, BrakeReleased, new DataCallback<SceneNode>(this.OnBrakeReleased)));
            entity.AddAction(new ScheduledAction(ForwardInput, ForwardPressed, new DataCallback<SceneNode>(this.OnForwardPressed)));
            entity.AddAction(new ScheduledAction(ForwardInput, ForwardReleased, new DataCallback<SceneNode>(this.OnForwardReleased)));
            entity.AddAction(new ScheduledAction(ForwardInput, ReversePressed, new DataCallback<SceneNode>(this.OnReversePressed)));
            entity.AddAction(new ScheduledAction(TurnInput, LeftPressed, new DataCallback<SceneNode>(this.OnLeftPressed)));
            entity.AddAction(new ScheduledAction(TurnInput, TurnReleased, new DataCallback<SceneNode>(this.OnTurnReleased)));
            entity.AddAction(new ScheduledAction(TurnInput, RightPressed, new DataCallback<SceneNode>(this.OnRightPressed)));
            entity.AddAction(new ScheduledAction(SeekInput, SeekPressed, new DataCallback<SceneNode>(this.OnSeekPressed)));
            entity.AddAction(new ScheduledAction(SeekInput, SeekReleased, new DataCallback<SceneNode>(this.OnSeekReleased)));
        }

        /// <summary>
        /// Ids are created once during type initialization, before any constructor registers them,
        /// so every controller uses the same group and action ids.
        /// </summary>
        public static readonly Id<ActionGroupTag> TurnInput = Id<ActionGroupTag>.Create();
        public static readonly Id<ActionGroupTag> ForwardInput = Id<ActionGroupTag>.Create();
        public static readonly Id<ActionGroupTag> SeekInput = Id<ActionGroupTag>.Create();
        public static readonly Id<ActionGroupTag> BrakeInput = Id<ActionGroupTag>.Create();
        public static readonly Id<ScheduledAction> BrakePressed = Id<ScheduledAction>.Create();
        public static readonly Id<ScheduledAction> BrakeReleased = Id<ScheduledAction>.Create();
        public static readonly Id<ScheduledAction> ForwardPressed = Id<ScheduledAction>.Create();
        public static readonly Id<ScheduledAction> ReversePressed = Id<ScheduledAction>.Create();
        public static readonly Id<ScheduledAction> ForwardReleased = Id<ScheduledAction>.Create();
        public static readonly Id<ScheduledAction> LeftPressed = Id<ScheduledAction>.Create();
        public static readonly Id<ScheduledAction> RightPressed = Id<ScheduledAction>.Create();
        public static readonly Id<ScheduledAction> TurnReleased = Id<ScheduledAction>.Create();
        public static readonly Id<ScheduledAction> SeekPressed = Id<ScheduledAction>.Create();
        public static readonly Id<ScheduledAction> SeekReleased = Id<ScheduledAction>.Create();
        public static readonly Id<ActionMarker> Unset = Id<ActionMarker>.Create();
        /// <summary>
        /// Resets direction and brake flags but leaves Seeking unchanged, so an active seek
        /// survives a clear.
        /// </summary>
        public void ClearFlags()
        {
            this.Flags.Forward = this.Flags.Reverse = this.Flags.Left = this.Flags.Right = this.Flags.Brake = false;
        }

        private void OnBrakePressed(SceneNode entity, object data)
        {
            this.Flags.Brake = true;
        }

        private void OnBrakeReleased(SceneNode entity, object data)
        {
            this.Flags.Brake = false;
        }

        private void OnForwardPressed(SceneNode entity, object data)
        {
            this.Flags.Forward = true;
            this.Flags.Reverse = false;
        }

        /// <summary>
        /// Pressing reverse cancels forward and vice versa, so the later of the two presses wins.
        /// </summary>
        private void OnReversePressed(SceneNode entity, object data)
        {
            this.Flags.Reverse = true;
            this.Flags.Forward = false;
        }

        private void OnForwardReleased(SceneNode entity, object data)
        {
            this.Flags.Forward = false;
            this.Flags.Reverse = false;
        }

        private void OnLeftPressed(SceneNode entity, object data)
        {
            this.Flags.Left = true;
            this.Flags.Right = false;
        }

        private void OnRightPressed(SceneNode entity, object data)
        {
            this.Flags.Right = true;
            this.Flags.Left = false;
        }

        /// <summary>
        /// One release clears both turn directions, matching the single TurnReleased action
        /// registered in TurnInput.
        /// </summary>
        private void OnTurnReleased(SceneNode entity, object data)
        {
            this.Flags.Left = false;
            this.Flags.Right = false;
        }

        private void OnSeekPressed(SceneNode entity, object data)
        {
            this.Flags.Seeking = true;
        }

        private void OnSeekReleased(SceneNode entity, object data)
        {
            this.Flags.Seeking = false;
        }

        private void Log(string message)
        {
            Logger.Write("ThrustController: " + message);
        }

        /// <summary>
        /// Force and torque are added to, not replaced, so they build up across calls unless reset
        /// elsewhere. Impulse is added to while seeking but overwritten while braking. Power is
        /// read from the body on each call and scales brake, pull and thrust.
        /// </summary>
        public void ComputeThrust(ref Microsoft.Xna.Framework.Vector2 force, ref Microsoft.Xna.Framework.Vector2 impulse, ref float torque)
        {
            float power = this.body.GetPower();
            float turnScale = 50f;
            float thrustPower = power;
            bool seeking = false;
            // Braking sets both dampings to 0.95 and makes impulse the opposite of velocity scaled
            // by power times 0.0001. The early return then skips seeking, thrust and turning. With
            // power 1000 and velocity (20, 0), the factor is 0.1 and impulse is set to (-2, 0).
            if (this.Flags.Brake)
            {
                this.body.AngularDamping = 0.95f;
                this.body.VelocityDamping = 0.95f;
                Microsoft.Xna.Framework.Vector2 current = this.body.GetBody().Velocity;
                float brake = power * 0.0001f;
                impulse = -current * brake;
                return;
            }

            // This offset from the body to Destination drives both the seeking pull and the facing
            // test further down.
            Microsoft.Xna.Framework.Vector2 origin = this.body.GetBody().GetPosition();
            Microsoft.Xna.Framework.Vector2 offset = this.Destination.GetPosition() - origin;
            // The pull grows with distance: distance 500 and power 1000 give pull 50, added to
            // impulse along the unit direction. Velocity damping is 0.95, and angular damping is 1
            // while forward or reverse is held, otherwise 0.95.
            if (this.Flags.Seeking)
            {
                float distance = offset.Length();
                seeking = true;
                if (seeking)
                {
                    this.body.VelocityDamping = 0.95f;
                    if (this.Flags.Forward || this.Flags.Reverse)
                    {
                        this.body.AngularDamping = 1f;
                    }
                    else
                    {
                        this.body.AngularDamping = 0.95f;
                    }

                    Microsoft.Xna.Framework.Vector2 direction = offset / distance;
                    float pull = distance * power * 0.0001f;
                    impulse.X = impulse.X + (direction.X * pull);
                    impulse.Y = impulse.Y + (direction.Y * pull);
                }
            }

            // Without seeking, velocity damping is 1. Angular damping is 0 when neither forward
            // nor reverse is held, and 1 when either is.
            if (!seeking)
            {
                if (!this.Flags.Forward && !this.Flags.Reverse)
                {
                    this.body.VelocityDamping = 1f;
                    this.body.AngularDamping = 0f;
                }
                else
                {
                    this.body.VelocityDamping = 1f;
                    this.body.AngularDamping = 1f;
                }
            }

            // Forward and reverse thrust apply only when the dot product of the normalized offset
            // and the facing exceeds 0.9. For a unit-length facing, that means within about 26
            // degrees of the target.
            if (!seeking)
            {
                Microsoft.Xna.Framework.Vector2 toTarget = offset;
                toTarget.Normalize();
                Microsoft.Xna.Framework.Vector2 facing = this.body.GetBody().GetFacing();
                float alignment = Vector2Helpers.Dot(toTarget, facing);
                bool aligned = alignment > 0.9;
                if (this.Flags.Forward)
                {
                    if (aligned)
                    {
                        // Thrust goes only into force.X, scaled by Engine.Weight and power. For
                        // example, Weight 2 and power 1000 add 2000.
                        force.X = force.X + (this.Engine.Weight * thrustPower);
                    }
                }

                // Reverse subtracts the same amount, so if both flags were set directly the two
                // would cancel.
                if (this.Flags.Reverse)
                {
                    if (aligned)
                    {
                        force.X = force.X - (this.Engine.Weight * thrustPower);
                    }
                }
            }

            // Turning applies whether or not seeking is on. Right lowers torque and Left raises it
            // by Engine.Depth times 50, so Depth 2 shifts torque by 100 either way, and both
            // together cancel.
            if (this.Flags.Right)
            {
                torque = torque - (this.Engine.Depth * turnScale);
            }

            if (this.Flags.Left)
            {
                torque = torque + (this.Engine.Depth * turnScale);
            }
        }

        /// <summary>
        /// Runs one thrust step, writing results into Input's Force, Impulse and Torque fields.
        /// </summary>
        public void Update(SceneNode entity)
        {
            this.ComputeThrust(ref this.Input.Force, ref this.Input.Impulse, ref this.Input.Torque);
        }
    }
}
