namespace Game
{
    public interface INamed
    {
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
        void Finished2(UnitTargetHandler handler);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        [System.Runtime.CompilerServices.SpecialName()]
        void Finished(UnitTargetHandler handler);
        void Link(Binding source, Binding target);
        void Unlink(Binding source, Binding target);
    }

    public sealed class ThrustController
    {
        public struct ThrustFlags
        {
            public bool Forward;
            public bool Reverse;
            public bool Left;
            public bool Right;
            public bool Active;
            public bool Seeking;
        }

        public ThrustController.ThrustFlags Flags;
        public Dimensions Engine;
        public float Gain;
        public IVector2Source Destination;
        private IRenderer body;
        public readonly SteeringParams Input;
        public ThrustController(IEntity entity, ref Dimensions engine, IRenderer body, SteeringParams input)
        {
            this.Engine = engine;
            this.body = body;
            this.Input = input;
            entity.AddTransition(new Transition2(Pilot, ActivateEvent, new Handler<IEntity>(this.OnActivate)));
            entity.AddTransition(new Transition2(Pilot, DeactivateEvent, new Handler<IEntity>(this.OnDeactivate)));
            entity.AddTransition(new Transition2(ForwardInput, ForwardPressed, new Handler<IEntity>(this.OnForwardPressed)));
            entity.AddTransition(new Transition2(ForwardInput, ForwardReleased, new Handler<IEntity>(this.OnForwardReleased)));
            entity.AddTransition(new Transition2(ForwardInput, ReversePressed, new Handler<IEntity>(this.OnReversePressed)));
            entity.AddTransition(new Transition2(StrafeInput, LeftPressed, new Handler<IEntity>(this.OnLeftPressed)));
            entity.AddTransition(new Transition2(StrafeInput, StrafeReleased, new Handler<IEntity>(this.OnStrafeReleased)));
            entity.AddTransition(new Transition2(StrafeInput, RightPressed, new Handler<IEntity>(this.OnRightPressed)));
            entity.AddTransition(new Transition2(RotateInput, SeekPressed, new Handler<IEntity>(this.OnSeekPressed)));
            entity.AddTransition(new Transition2(RotateInput, SeekReleased, new Handler<IEntity>(this.OnSeekReleased)));
        }

        public static readonly Box<Edge> StrafeInput = Box<Edge>.Create();
        public static readonly Box<Edge> ForwardInput = Box<Edge>.Create();
        public static readonly Box<Edge> RotateInput = Box<Edge>.Create();
        public static readonly Box<Edge> Pilot = Box<Edge>.Create();
        public static readonly Box<Transition2> ActivateEvent = Box<Transition2>.Create();
        public static readonly Box<Transition2> DeactivateEvent = Box<Transition2>.Create();
        public static readonly Box<Transition2> ForwardPressed = Box<Transition2>.Create();
        public static readonly Box<Transition2> ReversePressed = Box<Transition2>.Create();
        public static readonly Box<Transition2> ForwardReleased = Box<Transition2>.Create();
        public static readonly Box<Transition2> LeftPressed = Box<Transition2>.Create();
        public static readonly Box<Transition2> RightPressed = Box<Transition2>.Create();
        public static readonly Box<Transition2> StrafeReleased = Box<Transition2>.Create();
        public static readonly Box<Transition2> SeekPressed = Box<Transition2>.Create();
        public static readonly Box<Transition2> SeekReleased = Box<Transition2>.Create();
        public static readonly Box<Marker> Unset = Box<Marker>.Create();
        public void ClearFlags()
        {
            this.Flags.Forward = this.Flags.Reverse = this.Flags.Left = this.Flags.Right = this.Flags.Active = false;
        }

        private void OnActivate(IEntity entity, object data)
        {
            this.Flags.Active = true;
        }

        private void OnDeactivate(IEntity entity, object data)
        {
            this.Flags.Active = false;
        }

        private void OnForwardPressed(IEntity entity, object data)
        {
            this.Flags.Forward = true;
            this.Flags.Reverse = false;
        }

        private void OnReversePressed(IEntity entity, object data)
        {
            this.Flags.Reverse = true;
            this.Flags.Forward = false;
        }

        private void OnForwardReleased(IEntity entity, object data)
        {
            this.Flags.Forward = false;
            this.Flags.Reverse = false;
        }

        private void OnLeftPressed(IEntity entity, object data)
        {
            this.Flags.Left = true;
            this.Flags.Right = false;
        }

        private void OnRightPressed(IEntity entity, object data)
        {
            this.Flags.Right = true;
            this.Flags.Left = false;
        }

        private void OnStrafeReleased(IEntity entity, object data)
        {
            this.Flags.Left = false;
            this.Flags.Right = false;
        }

        private void OnSeekPressed(IEntity entity, object data)
        {
            this.Flags.Seeking = true;
        }

        private void OnSeekReleased(IEntity entity, object data)
        {
            this.Flags.Seeking = false;
        }

        private void Log(string message)
        {
            Logger.Write("ThrustController: " + message);
        }

        public void ComputeThrust(ref Microsoft.Xna.Framework.Vector2 position, ref Microsoft.Xna.Framework.Vector2 velocity, ref float speed)
        {
            float power = this.body.GetPower();
            float turnScale = 50f;
            float strafePower = power;
            bool seeking = false;
            if (this.Flags.Active)
            {
                this.body.SpeedDamping = 0.95f;
                this.body.VelocityDamping = 0.95f;
                Microsoft.Xna.Framework.Vector2 current = this.body.Motion.Velocity;
                float brake = power * 0.0001f;
                velocity = -current * brake;
                return;
            }

            Microsoft.Xna.Framework.Vector2 origin = this.body.Motion.GetPosition();
            Microsoft.Xna.Framework.Vector2 offset = this.Destination.GetVector() - origin;
            if (this.Flags.Seeking)
            {
                float distance = offset.Length();
                seeking = true;
                if (seeking)
                {
                    this.body.VelocityDamping = 0.95f;
                    if (this.Flags.Forward || this.Flags.Reverse)
                    {
                        this.body.SpeedDamping = 1f;
                    }
                    else
                    {
                        this.body.SpeedDamping = 0.95f;
                    }

                    Microsoft.Xna.Framework.Vector2 direction = offset / distance;
                    float pull = distance * power * 0.0001f;
                    velocity.X = velocity.X + (direction.X * pull);
                    velocity.Y = velocity.Y + (direction.Y * pull);
                }
            }

            if (!seeking)
            {
                if (!this.Flags.Forward && !this.Flags.Reverse)
                {
                    this.body.VelocityDamping = 1f;
                    this.body.SpeedDamping = 0f;
                }
                else
                {
                    this.body.VelocityDamping = 1f;
                    this.body.SpeedDamping = 1f;
                }
            }

            if (!seeking)
            {
                Microsoft.Xna.Framework.Vector2 toTarget = offset;
                toTarget.Normalize();
                Microsoft.Xna.Framework.Vector2 facing = this.body.GetOrientation().GetForward();
                float alignment = VectorMath.Dot(toTarget, facing);
                bool aligned = alignment > 0.9;
                if (this.Flags.Left)
                {
                    if (aligned)
                    {
                        position.X = position.X + (this.Engine.Weight * strafePower);
                    }
                }

                if (this.Flags.Right)
                {
                    if (aligned)
                    {
                        position.X = position.X - (this.Engine.Weight * strafePower);
                    }
                }
            }

            if (this.Flags.Forward)
            {
                speed = speed - (this.Engine.Depth * turnScale);
            }

            if (this.Flags.Reverse)
            {
                speed = speed + (this.Engine.Depth * turnScale);
            }
        }

        public void Update(IEntity entity)
        {
            this.ComputeThrust(ref this.Input.Position, ref this.Input.Velocity, ref this.Input.Speed);
        }
    }
}
