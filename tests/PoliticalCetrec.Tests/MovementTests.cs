/*
 * Drives units built the way the world builds them, then steps SimulationHost frames and checks
 * physics, controllers and queries. Spawn makes a body from an Agent and wraps it with a transform
 * pair into a Binding. It then raises Created, ModelPlaced and Activated, so the body is awake
 * before the first frame. Frames advances the world, and GoalAt builds a still PhysicsGoal at a
 * point. Each test owns its host through a using declaration, so no state is shared between tests.
 * Controllers sit on a spawned unit's Collider and steering, and are toggled by raising named
 * events looked up on the unit.
 */
using System;
using Game;
using Geometry;
using Microsoft.Xna.Framework;
using Xunit;

namespace PoliticalCetrec.Tests
{
    // Movement and steering: unit bodies, thrust and aim, steering, the planner, turrets, vehicle wiring, queries.
    public class MovementTests
    {
        /// <summary>
        /// Minimal transform pair: no first target, and a Second actor starting at the identity
        /// that Spawn then moves to the spawn point.
        /// </summary>
        sealed class Pair : IUnitPair
        {
            public ITarget First => null;
            public Actor Second { get; } = new Actor(Matrix.Identity);
        }

        /// <summary>
        /// Concrete TimedBody for the wiring test; it passes 10L and the engine dimensions by
        /// reference to the base.
        /// </summary>
        sealed class Hull : TimedBody
        {
            public Hull(Dimensions engine) : base(10L, ref engine) { }
        }

        // A unit as the world makes it: its body from an Agent, its transform pair, then ModelPlaced
        // and Activated raised on its events, which wakes the body.
        static Binding Spawn(SimulationHost host, Vector2 at, Action<EntityEvents> wire = null, int group = 1)
        {
            var sprite = new Sprite(1f, 100f);
            // The group value fills both of the first two FilterSet slots; the overlap test relies
            // on group 1 units not being pushed by a group 2 unit.
            var agent = new Agent(ref sprite, new DefaultFilter { Radius = 1f }, new FilterSet<Binding>(group, group, 0));
            var events = new EntityEvents();
            var body = agent.CreateInteraction(events);
            // Runs before the Binding exists and before any event is raised, so a wiring hook such
            // as VehicleBinding sees Created, ModelPlaced and Activated.
            wire?.Invoke(events);
            var pair = new Pair();
            pair.Second.WorldTransform = Matrix.CreateTranslation(at.X, 0f, at.Y);
            var unit = new Binding(host, null, null, events, pair, null, null, new ItemSequence(events), body, null);
            // Registers the pair's actor under Actor.SharedIds, so property lookups on the unit
            // find the same actor whose transform was just set.
            unit.GetProperties()[Actor.SharedIds] = pair.Second;
            events.RaiseCreated(unit);
            events.RaiseModelPlaced(unit);
            events.RaiseActivated(unit);
            return unit;
        }

        /// <summary>
        /// Advances the world by count frames; a count of zero or less processes nothing.
        /// </summary>
        static void Frames(SimulationHost host, int count)
        {
            for (int i = 0; i < count; i++)
                host.GetWorld().ProcessFrame();
        }

        /// <summary>
        /// Builds a goal at a fixed point with zero velocity, met within 0 to near, with a MaxSpeed
        /// range of 0 to 1 and the given MaxFacing pair.
        /// </summary>
        static PhysicsGoal GoalAt(Vector2 at, float near)
        {
            var body = new Body(at, Vector2.Zero);
            return new PhysicsGoal(ref body) { Target = new ZeroBasedRange(0f, near), MaxSpeed = new BoundedRange(0f, 1f), MaxFacing = new FloatPair { X = 30f, Y = 0.1f } };
        }

        [Fact]
        public void UnitBodyMovesUnderForceAndTorqueThenSleepsAndWakes()
        {
            using var host = new SimulationHost();
            var unit = Spawn(host, new Vector2(5f, 0f));
            var body = unit.Collider;
            Frames(host, 1);
            // Activated at spawn, the body counts as colliding (awake) after its first frame.
            Assert.True(body.IsCollidingNow());

            // With half damping, a push of 2 moves the body from 5 to 7, then to 8, and it settles
            // near 9. These values match a per-frame move of 2 that halves each frame (2 + 1 + 0.5
            // + … approaches 4).
            body.VelocityDamping = 0.5f;
            body.AngularDamping = 0f;
            body.ApplyForce(new Vector2(2f, 0f), Vector2.Zero);
            body.ApplyTorque(0.25f);
            Frames(host, 1);
            Assert.Equal(7f, body.Origin.X, 4);
            Assert.Equal(0.25f, body.GetBodyState().Angle, 4);
            // The body's position is written back to the model's local transform, checked here on
            // its X translation M41.
            Assert.Equal(7f, unit.Model.Second.LocalTransform.M41, 4);
            Frames(host, 1);
            Assert.Equal(8f, body.Origin.X, 4);
            Assert.Equal(0.25f, body.GetBodyState().Angle, 4);

            // Thirty frames later the body has stopped and gone to sleep; SetColliding(true) wakes
            // it directly.
            Frames(host, 30);
            Assert.False(body.IsCollidingNow());
            Assert.Equal(Vector2.Zero, body.GetBodyState().Velocity);
            Assert.Equal(9f, body.Origin.X, 3);
            body.SetColliding(true);
            Assert.True(body.IsCollidingNow());

            // Counts steering passes to show that a rest and a wake within one frame leave the
            // handlers registered once, not twice.
            int steered = 0;
            body.Steering += node => steered++;
            body.SetColliding(false); // put to rest and woken again before the rest's deferred reset runs
            body.SetColliding(true);
            Frames(host, 2);
            Assert.Equal(1, steered); // its handlers joined once: one steering pass a frame
        }

        [Fact]
        public void OverlappingBodiesArePushedApartByTheirOverlap()
        {
            using var host = new SimulationHost();
            // Each body has radius 1, so a and b, 1.5 apart, overlap by 0.5 and each is pushed
            // half of that, 0.25, away from the other.
            var a = Spawn(host, new Vector2(0f, 0f)).Collider;
            var b = Spawn(host, new Vector2(1.5f, 0f)).Collider;
            // A group 2 unit at distance 1 from a overlaps it too, yet stays where it was.
            var stranger = Spawn(host, new Vector2(0f, 1f), group: 2).Collider;
            // Linked into the view like a and b, so its staying put comes from its group, not from
            // being left out.
            host.GetView().Link(stranger);

            host.GetView().Link(a);
            host.GetView().Link(b);
            Frames(host, 3);

            Assert.Equal(-0.25f, a.Origin.X, 4);
            Assert.Equal(1.75f, b.Origin.X, 4);
            Assert.Equal(new Vector2(0f, 1f), stranger.Origin);

            // Two bodies on one point have no direction between them; the test still expects them
            // to end exactly 2 apart, the sum of their radii.
            var c = Spawn(host, new Vector2(50f, 50f)).Collider;
            var d = Spawn(host, new Vector2(50f, 50f)).Collider; // on the very same point
            host.GetView().Link(c);
            host.GetView().Link(d);
            Frames(host, 3);
            Assert.Equal(2f, Vector2.Distance(c.Origin, d.Origin), 4);
        }

        [Fact]
        public void ThrustFlagsGiveForceImpulseAndTorque()
        {
            using var host = new SimulationHost();
            var unit = Spawn(host, Vector2.Zero);
            var body = unit.Collider;
            // With Weight 2 and Depth 0.5, the forward flag is expected to give a force of 200
            // along X and the left flag a torque of 25, with no impulse.
            var engine = new Dimensions { Weight = 2f, Depth = 0.5f };
            var thrust = new ThrustController(unit, ref engine, body, body.steering);
            thrust.Destination = new IVector2Source(10f, 0f);
            Vector2 force = default, impulse = default;
            float torque = 0f;

            // Flags are set by raising the unit's named events, looked up with Find, and are read
            // back by ComputeThrust.
            unit.Find(ThrustController.ForwardPressed).Raise(unit, null);
            unit.Find(ThrustController.LeftPressed).Raise(unit, null);
            thrust.ComputeThrust(ref force, ref impulse, ref torque);
            Assert.Equal(new Vector2(200f, 0f), force);
            Assert.Equal(25f, torque);
            Assert.Equal(Vector2.Zero, impulse);

            // With seek also raised, the test expects no force, an impulse of 0.1 along X toward
            // (10, 0), and VelocityDamping set to 0.95.
            unit.Find(ThrustController.SeekPressed).Raise(unit, null);
            force = impulse = default;
            thrust.ComputeThrust(ref force, ref impulse, ref torque);
            Assert.Equal(Vector2.Zero, force);
            Assert.Equal(0.1f, impulse.X, 5);
            Assert.Equal(0.95f, body.VelocityDamping);

            // Braking against a velocity of 50 along Y gives an impulse of -0.5 on Y, opposite the
            // motion.
            unit.Find(ThrustController.BrakePressed).Raise(unit, null);
            body.SetBody(new Body(Vector2.Zero, Vector2.Zero) { Velocity = new Vector2(0f, 50f) });
            impulse = default;
            thrust.ComputeThrust(ref force, ref impulse, ref torque);
            Assert.Equal(-0.5f, impulse.Y, 5);
        }

        [Fact]
        public void AimControllerSetsItsModeAndTurnsAMatrix()
        {
            using var host = new SimulationHost();
            var unit = Spawn(host, Vector2.Zero);
            var aim = new AimController(unit);
            // Before any transition, ApplyRotation leaves the matrix as it is.
            var matrix = Matrix.Identity;

            aim.ApplyRotation(ref matrix);
            Assert.Equal(Matrix.Identity, matrix);
            // After Aim and Lock, the mode is Aiming and locked, and the matrix turns by 0.06
            // about Y, checked on its M13 entry.
            unit.Find(AimController.AimTransition).Raise(unit, null);
            unit.Find(AimController.LockTransition).Raise(unit, null);
            aim.ApplyRotation(ref matrix);
            Assert.Equal(AimController.AimInfo.AimMode.Aiming, aim.state.Mode);
            Assert.True(aim.state.IsLocked);
            Assert.Equal(Matrix.CreateRotationY(0.06f).M13, matrix.M13, 5);
            // Passing the already turned matrix again after Fire is expected to bring M13 back to
            // 0.
            unit.Find(AimController.FireTransition).Raise(unit, null);
            aim.ApplyRotation(ref matrix);
            Assert.Equal(0f, matrix.M13, 5);
        }

        [Fact]
        public void MoveControllerSteersToTheGoalThenStops()
        {
            using var host = new SimulationHost();
            var unit = Spawn(host, Vector2.Zero);
            var body = unit.Collider;
            // Small Weight and Depth keep the thrust gentle, so the unit reaches the goal at (40,
            // 30) over many frames.
            var engine = new Dimensions { Weight = 0.01f, Depth = 0.001f };
            var thrust = new ThrustController(unit, ref engine, body, body.steering);
            var steering = new MoveController(unit, host.GetWorld(), body, thrust);
            var goal = GoalAt(new Vector2(40f, 30f), 5f);

            int moved = 0;
            // Moved fires when the steering lets go of its goal; the test expects one call even
            // after 400 further frames.
            steering.AddMoved((node, phase) => moved++);
            steering.SetGoal(goal);
            int frames = 0;
            var state = body.GetBodyState();
            // Checks the goal against the body's state after each frame and gives up after 600
            // frames.
            while (!goal.TryEvaluate(ref state) && frames++ < 600)
            {
                Frames(host, 1);
                state = body.GetBodyState();
            }
            Assert.True(frames < 600, "the unit never met its goal");

            Frames(host, 400);
            Assert.Equal(1, moved); // on arrival the steering lets go
            Assert.Equal(Vector2.Zero, body.GetBodyState().Velocity);
            steering.Stop();
            Frames(host, 2); // listening again from the next frame: it brakes
            Assert.True(thrust.Flags.Brake);
        }

        [Fact]
        public void ContactSolverQueuesAPlanOnTheUnitAndRaisesCompleted()
        {
            using var host = new SimulationHost();
            var unit = Spawn(host, Vector2.Zero);
            var body = unit.Collider;
            var engine = new Dimensions { Weight = 0.01f, Depth = 0.00628f };
            var thrust = new ThrustController(unit, ref engine, body, body.steering);
            var solver = new ContactSolver(unit, host.GetWorld(), body, thrust);
            // Records the phase and the distance from (12, 0) at the moment the solver reports
            // completion.
            Phase? completed = null;
            float reachedAt = -1f;
            solver.Completed += (node, phase) => { completed = phase; reachedAt = Vector2.Distance(body.Origin, new Vector2(12f, 0f)); };

            var target = new Body(new Vector2(12f, 0f), Vector2.Zero); // 12 ahead of the unit
            var goal = new PhysicsGoal(ref target) { Target = new ZeroBasedRange(0f, 4f) };
            Frames(host, 40); // the unit has come to rest: its body sleeps
            Assert.False(body.IsCollidingNow());
            // SetGoal alone moves nothing: completion stays unset and the position stays at zero
            // until frames run.
            solver.SetGoal(goal);
            Assert.Null(completed);
            Assert.Equal(Vector2.Zero, body.GetBodyState().GetPosition());

            Frames(host, 5); // the plan's first step, set at once, moves the woken unit
            Assert.NotEqual(Vector2.Zero, body.GetBodyState().GetPosition());
            Frames(host, 55);
            Assert.NotNull(completed);
            Assert.InRange(reachedAt, 0f, 4f); // the played flags moved the unit as the search simulated it

            completed = null;
            solver.SetGoal(new PhysicsGoal(ref target) { MaxSpeed = new BoundedRange(0.05f, 1f) }); // a goal without a distance range
            Frames(host, 60);
            // Completion is also expected when the goal carries only a speed range.
            Assert.NotNull(completed);
        }

        [Fact]
        public void VehicleControllerTurnsTheTurretTowardTheTarget()
        {
            using var host = new SimulationHost();
            var unit = Spawn(host, Vector2.Zero);
            // The turret is an actor separate from the unit and starts at the identity.
            var turret = new Actor(Matrix.Identity);
            var aim = new AimController(unit);
            var vehicle = new VehicleController(unit, host.GetWorld(), turret, aim);
            // Keeps the turret's WorldTransform equal to its LocalTransform in each animation
            // phase.
            unit.AddHandler(UpdateScheduler.UpdatePhase.Animation, node => turret.WorldTransform = turret.LocalTransform);

            vehicle.SetTarget(GoalAt(new Vector2(0f, 10f), 5f));
            Frames(host, 60);

            // The X and Z of the turret's first row give its forward in the ground plane, where
            // world Z carries the Vector2 Y as in Spawn. The target (0, 10) lies along +Y, so a
            // dot above cos 0.06 means the turret is within 0.06 radians of it.
            var forward = new Vector2(turret.WorldTransform.M11, turret.WorldTransform.M13);
            Assert.True(Vector2.Dot(forward, Vector2.UnitY) > Math.Cos(0.06), "turret forward " + forward);
        }

        [Fact]
        public void VehicleBindingAndFormationAgentWireACreatedUnit()
        {
            using var host = new SimulationHost();
            VehicleBinding<Hull> vehicle = null;
            FormationAgent<Hull> member = null;
            var hull = new Hull(new Dimensions { Weight = 0.01f, Depth = 0.001f });
            // The wiring hooks build their controllers while Spawn raises events; both share one
            // Hull and the value 300.0.
            var unit = Spawn(host, Vector2.Zero, events => vehicle = new VehicleBinding<Hull>(hull, events, 300.0));
            var other = Spawn(host, Vector2.Zero, events => member = new FormationAgent<Hull>(hull, events, 300.0));

            // The test checks 0.99 linear damping on the vehicle's agent and 0.99 angular damping
            // on the member's agent.
            Assert.Equal(0.99f, unit.Collider.agent.LinearDamping);
            Assert.NotNull(unit.Find(ThrustController.ForwardPressed));
            Assert.NotNull(other.Find(AimController.AimTransition));
            Assert.Equal(0.99f, other.Collider.agent.AngularDamping);
            Assert.NotNull(member.mover);

            var order = new SeekingItem(new IVector2Source(20f, 0f));
            // An order left in pendingOrders is expected at the front of the unit's queue within
            // two frames, while the goal at (20, 0) moves the unit forward.
            vehicle.pendingOrders.Enqueue(order);
            vehicle.steering.SetGoal(GoalAt(new Vector2(20f, 0f), 5f));
            Frames(host, 2);
            Assert.Same(order, unit.Orders.First());
            Frames(host, 20);
            Assert.True(unit.Collider.Origin.X > 0.5f);
        }

        [Fact]
        public void CollisionQueriesFindTheNearestUnit()
        {
            using var host = new SimulationHost();
            var origin = Spawn(host, Vector2.Zero);
            var ahead = Spawn(host, new Vector2(3f, 0f));
            var aside = Spawn(host, new Vector2(0f, 2f));
            var far = Spawn(host, new Vector2(50f, 0f));

            Binding nearest = null;
            float distance = float.MaxValue;
            // TryFindNearest keeps the closest candidate within 0 to 10: far, at 50, is skipped,
            // and aside, at 2, beats ahead, at 3.
            foreach (var candidate in new[] { far, ahead, aside })
                CollisionQueries.TryFindNearest(origin, candidate, new FloatRange(0f, 10f), ref nearest, ref distance);
            Assert.Same(aside, nearest);

            // The state is reset before the second query. With 0.9 and 10, the test expects ahead
            // at 3 rather than aside at 2, so aside falls outside what this query accepts.
            nearest = null;
            distance = float.MaxValue;
            foreach (var candidate in new[] { far, ahead, aside })
                CollisionQueries.TryFindNearestWithin(origin, candidate, 0.9f, 10f, ref nearest, ref distance);
            Assert.Same(ahead, nearest);
        }
    }
}
