/*
 * Exercises unit orders and what serves them: order queues and pending batches, orders that pick
 * targets and drive a thrust host, sensors and moving bodies fed by the broadphase, formations,
 * missions and cargo. Unit builds each unit from a SpatialScene template with an Agent collider
 * and a MoverFactory queue. It hands the unit to its collider by raising ModelPlaced and places
 * the body without waking it. The Steering stub records Link and Unlink as text, so tests can
 * check which target an order sought. xUnit makes one instance per test, so each test gets its own
 * SimulationHost, released in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using Geometry;
using Microsoft.Xna.Framework;
using Xunit;

namespace PoliticalCetrec.Tests
{
    public class OrderTests : IDisposable
    {
        private readonly SimulationHost host = new SimulationHost();

        public void Dispose()
        {
            host.Dispose();
        }

        // A unit as a template builds it: a collider (Agent) and an order queue (MoverFactory); the thrust host is optional.
        private Binding Unit(Vector2 at, Role role = null, IThrustHost sink = null)
        {
            var sprite = new Sprite(1f, 1f);
            var template = new SpatialScene { Name = "unit", Motion = new Agent(ref sprite, new DefaultFilter(), default(FilterSet<Binding>)) };
            template.SetMover(new MoverFactory());
            // Only when a thrust host is given does the template get a Caster, which returns that
            // one host for any events.
            if (sink != null)
                template.Vehicle = new Caster(sink);
            Binding unit = template.Acquire(host, null);
            unit.Events.RaiseModelPlaced(unit); // what the model pair does on Created: hands the unit to its collider
            unit.Collider.SetBody(new Body(at, Vector2.Zero)); // placed, without waking its body
            unit.Role = role;
            return unit;
        }

        private sealed class Caster : ICaster
        {
            private readonly IThrustHost host;
            public Caster(IThrustHost host) { this.host = host; }
            public IThrustHost Cast(EntityEvents events) { return host; }
        }

        private sealed class Steering : IThrustHost
        {
            /// <summary>
            /// Link is recorded with the X of the target collider's origin, and Unlink as halt; the
            /// other members do nothing.
            /// </summary>
            public readonly List<string> Calls = new List<string>();
            public ICaster Anchor() { return null; }
            public void ApplyThrust(Binding unit, IVector2Source target, ThrustLevel level, Switch toggle) { }
            public void AdjustThrust(Binding unit, ObservedTargetList targets, ThrustLevel level) { }
            public void RemoveFinished(UnitTargetHandler handler) { }
            public void AddFinished(UnitTargetHandler handler) { }
            public void Link(Binding source, Binding target) { Calls.Add("toward " + target.Collider.Origin.X); }
            public void Unlink(Binding source, Binding target) { Calls.Add("halt"); }
        }

        // An order that is done as soon as it is activated (its target list is empty).
        private static TargetSource Order()
        {
            return new ProxyItemOne(new ObservedTargetList(null));
        }

        // job 1: the order queue of a unit
        [Fact]
        public void OrdersQueueAdvanceRepeatAndAreRemoved()
        {
            Binding unit = Unit(Vector2.Zero);
            ItemSequence queue = unit.Orders;
            var log = new List<string>();
            var names = new Dictionary<TargetSource, string>();
            // Logs the order that reaches the front, the one that leaves unfinished and the one
            // that is done, naming each through the names map.
            var watcher = new MoverController(o => log.Add("front " + names[o]), o => log.Add("left " + names[o]), o => log.Add("done " + names[o]));
            watcher.Attach(queue);
            TargetSource a = Order(), b = Order(), c = Order();
            names[a] = "a"; names[b] = "b"; names[c] = "c";
            // One repeat: after its first activation, a is put back at the end rather than
            // dropped.
            a.RepeatCount = 1;
            queue.Append(a);
            queue.Append(b);
            // The queue reports the unit it belongs to.
            Assert.Same(unit, queue.Owner());
            queue.ActivateFirst(); // a is done once, and goes back at the end
            Assert.Equal(new[] { b, a }, queue.Items());
            // b is done and a comes to the front again, logged as a second "front a".
            queue.ActivateFirst();
            Assert.Equal(new[] { a }, queue.Items());
            queue.Append(c);
            // Removing a while it is at the front logs "left a", and c becomes the front.
            queue.Remove(a);
            queue.ActivateFirst(); // c, the new front, advances the queue
            Assert.Empty(queue.Items());
            Assert.Equal(new[] { "front a", "done a", "front b", "done b", "front a", "left a", "front c", "done c" }, log);
            watcher.Detach();
        }

        [Fact]
        public void PendingOrdersGoInFrontOnceAndAClearedOrderCanBeGivenAgain()
        {
            ItemSequence queue = Unit(Vector2.Zero).Orders;
            var pending = new CommandQueue();
            TargetSource a = Order(), b = Order(), c = Order();
            queue.Append(a);
            // PushFront places b ahead of a once the pending batch is appended.
            pending.PushFront(b);
            queue.AppendRange(pending);
            Assert.Same(b, queue.First());
            a.Activate(); // a is no longer at the front: its end does not move the queue
            Assert.Equal(new[] { b, a }, queue.Items());
            pending.Enqueue(c);
            queue.AppendRange(pending); // a later batch goes at the end
            Assert.Equal(new[] { b, a, c }, queue.Items());
            // Appending a cleared batch empties the queue; a is then expected to be accepted
            // again.
            pending.Clear();
            queue.AppendRange(pending);
            Assert.Null(queue.First());
            queue.Append(a);
            Assert.Same(a, queue.First());
        }

        [Fact]
        public void OrdersEnqueuedWhilePendingOnesAreTakenAreAllTaken()
        {
            var pending = new CommandQueue();
            TargetSource order = Order();
            const int count = 1000000;
            // A second thread enqueues one million times while this thread takes batches. The last
            // take, after the thread ends, collects whatever arrived after the loop's final check.
            // The sum must equal the count, so no enqueue may be lost between takes.
            var giver = new System.Threading.Thread(() => { for (int i = 0; i < count; i++) pending.Enqueue(order); });
            int taken = 0;
            giver.Start();
            while (giver.IsAlive)
            {
                List<TargetSource> batch; bool cleared, dirty;
                // The cleared and dirty outputs are not checked here.
                pending.TakePending(out batch, out cleared, out dirty);
                taken += batch.Count;
            }
            List<TargetSource> rest; bool restCleared, restDirty;
            pending.TakePending(out rest, out restCleared, out restDirty);
            Assert.Equal(count, taken + rest.Count);
        }

        // job 2: orders over targets
        [Fact]
        public void OrdersFindTheirTargetsAndSeekTheNearestOrHalt()
        {
            var steering = new Steering();
            // Only unit gets the recording thrust host; near, at X 10, and far, at X 50, are plain
            // units.
            Binding unit = Unit(Vector2.Zero, null, steering), near = Unit(new Vector2(10, 0)), far = Unit(new Vector2(50, 0));
            var targets = new ObservedTargetList(unit);
            targets.Add(far);
            targets.Add(near);
            // The proxy's list is built over targets, so its NearestTarget also gives near.
            var proxy = new ProxyItemTwo(new ObservedTargetList(unit, targets));
            var seek = new SeekBehavior(unit, far, targets);
            unit.Orders.Append(seek);
            unit.Orders.Append(proxy);
            // FirstTarget follows insertion order and gives far; NearestTarget compares distances
            // and gives near.
            Assert.Same(far, seek.FirstTarget());
            Assert.Same(near, seek.NearestTarget());
            Assert.Same(near, proxy.NearestTarget());
            var collected = new List<Binding>();
            // Each of the two orders adds its targets, so the two-item list appears twice.
            unit.Orders.CollectTargets(collected);
            Assert.Equal(new[] { far, near, far, near }, collected);
            // Activating the seek order links toward its nearest target at X 10; after the list is
            // cleared, activating again unlinks, which is recorded as halt.
            seek.Activate();
            targets.Clear();
            seek.Activate();
            Assert.Equal(new[] { "toward 10", "halt" }, steering.Calls);
        }

        [Fact]
        public void GoingToAPointIsDoneWhenTheUnitStandsThere()
        {
            // The unit stands at (100, 0), the first order's point, so that order counts as
            // arrived on activation and the queue moves on.
            Binding unit = Unit(new Vector2(100, 0));
            var there = new SeekingItem(new IVector2Source(100, 0));
            var farther = new SeekingItem(new IVector2Source(300, 0));
            unit.Orders.Append(there);
            unit.Orders.Append(farther);
            unit.Orders.ActivateFirst();
            Assert.True(there.IsArrived());
            Assert.Same(farther, unit.Orders.First());
            unit.Orders.ActivateFirst();
            Assert.False(farther.IsArrived());
            Body goal;
            // The remaining order's steering yields a goal body at (300, 0).
            farther.Steering().Evaluate(TickInterval.Zero, out goal);
            Assert.Equal(new Vector2(300, 0), goal.GetPosition());
        }

        private sealed class Pair : IUnitPair
        {
            public ITarget First { get { return null; } }
            public Actor Second { get; } = new Actor(Matrix.Identity);
        }

        // A vehicle as the world spawns one: body, transform pair, vehicle wiring and order queue, then activated.
        [Fact]
        public void TheFrontGoToOrderSteersTheVehicleThere()
        {
            var sprite = new Sprite(1f, 100f);
            var events = new EntityEvents();
            Entity body = new Agent(ref sprite, new DefaultFilter { Radius = 1f }, new FilterSet<Binding>(1, 1, 0)).CreateInteraction(events);
            // Casting VehicleSettings with these events yields the VehicleBinding whose steering
            // the test listens to.
            var vehicle = (VehicleBinding<VehicleSettings>)new VehicleSettings("car", new Dimensions { Weight = 0.01f, Depth = 0.001f }, 300.0).Cast(events);
            // The Binding takes the vehicle, an order queue made by MoverFactory, and the body.
            var car = new Binding(host, null, null, events, new Pair(), vehicle, null, new MoverFactory().CreateMover(events), body, null);
            events.RaiseCreated(car);
            events.RaiseModelPlaced(car);
            car.Activate();
            for (int i = 0; i < 10; i++)
                host.GetWorld().ProcessFrame(); // the body comes to rest
            float arrivedAt = 0f;
            // Records the car's X when the steering reports it moved; the point is 30, and
            // anything from 25 to 35 passes.
            vehicle.steering.AddMoved((unit, phase) => arrivedAt = car.Collider.Origin.X);
            car.Orders.Append(new SeekingItem(new IVector2Source(30f, 0f)));
            for (int i = 0; i < 300; i++)
                host.GetWorld().ProcessFrame();
            Assert.InRange(arrivedAt, 25f, 35f);
        }

        // job 3: targets and sensors
        [Fact]
        public void ATargetThatGoesAwayLeavesTheList()
        {
            // a and b both stand at (1, 1); only a is released, so b stays in the list.
            Binding unit = Unit(Vector2.Zero), a = Unit(Vector2.One), b = Unit(Vector2.One);
            var targets = new ObservedTargetList(unit, a);
            targets.Add(b);
            a.Events.RaiseReleased(a); // a is released
            Assert.Equal(new[] { b }, targets);
            // Releasing the owner empties the whole list.
            unit.Events.RaiseReleased(unit);
            Assert.Equal(0, targets.Count());
        }

        [Fact]
        public void SensorsCollectTheUnitsInRangeByRole()
        {
            // Each Role gets its own EqualsFilter; unit and friend share one role, and stranger
            // has another.
            var ours = new Role(new EqualsFilter());
            Binding unit = Unit(Vector2.Zero, ours), friend = Unit(new Vector2(20, 0), ours), stranger = Unit(new Vector2(0, 20), new Role(new EqualsFilter())), away = Unit(new Vector2(500, 0), ours);
            foreach (Binding each in new[] { unit, friend, stranger, away })
                host.GetView().Link(each.Entity);
            var any = new TargetTracker(unit);
            var friendly = new FriendlyTargetTracker(unit);
            // A range of 100 covers friend and stranger, both 20 away, but not away, at 500.
            any.Range(100f);
            friendly.Range(100f);
            Assert.Same(unit.Entity, friendly.GetParent());
            host.GetWorld().ProcessFrame(); // the layer's node joins the physics phase
            host.GetWorld().ProcessFrame(); // its broadphase pairs each sensor with the units in its range
            Assert.True(any.targets.Count() == 2 && any.targets.Contains(friend) && any.targets.Contains(stranger));
            // The friendly tracker keeps only the unit of the same role.
            Assert.Equal(new[] { friend }, friendly.targets);
            var sprite = new Sprite(1f, 1f);
            Entity loose = new Agent(ref sprite, new DefaultFilter(), default(FilterSet<Binding>)).CreateInteraction(new EntityEvents()); // not yet handed its unit
            // An entity not yet given a unit is refused, and the list stays at two.
            Assert.Null(any.TryAttach(loose, null));
            Assert.Equal(2, any.targets.Count());
            // A zero range detaches the tracker from its parent.
            friendly.Range(0f);
            Assert.Null(friendly.GetParent());
        }

        [Fact]
        public void AMovingBodyTakesTheUnitsItMayMoveInItsWorld()
        {
            var ours = new Role(new EqualsFilter());
            Binding owner = Unit(Vector2.Zero), friend = Unit(Vector2.One, ours), stranger = Unit(Vector2.One, new Role(new RejectAllFilter()));
            EntityLinks world = host.GetView();
            var body = new MovingBody(owner, world, new Vector2(0, 0));
            // The test expects friend to be taken and stranger, whose role uses RejectAllFilter,
            // to be left out.
            body.CanMove = (b, privileges) => privileges != null && privileges.IsBefore(ours.GetPrivileges());
            // Setting the speed twice leaves the body in one layer, which LayerKey reports as the
            // world.
            body.Speed = 10f;
            body.Speed = 20f;
            Assert.Same(world, body.LayerKey);
            world.Link(friend.Entity);
            world.Link(stranger.Entity);
            host.GetWorld().ProcessFrame(); // the layer's node joins the physics phase
            host.GetWorld().ProcessFrame(); // its broadphase pairs the body with the units it overlaps
            Assert.Equal(new[] { friend }, body.mover);
            var sprite = new Sprite(1f, 1f);
            Assert.Null(body.TryAttach(new Agent(ref sprite, new DefaultFilter(), default(FilterSet<Binding>)).CreateInteraction(new EntityEvents()), null)); // a body not yet handed its unit
            Assert.Equal(new[] { friend }, body.mover);
            // A speed of zero takes the body out of its layer, and a nonzero speed puts it back.
            body.Speed = 0f;
            Assert.Null(body.LayerKey);
            body.Speed = 10f;
            Assert.Same(world, body.LayerKey);
        }

        // job 4: formations
        [Fact]
        public void AFormationPlacesItsAgentsAroundTheLeaderAndRearrangesWhenOneLeaves()
        {
            // Five agents on the X axis; the leader's transform translates by (100, 100).
            Binding[] agents = Enumerable.Range(0, 5).Select(i => Unit(new Vector2(i, 0))).ToArray();
            var formation = new Formation();
            var grid = new GridLayout(2);
            // Arrangement indices follow the order added: 0 is the list, 1 the grid of 2, 2 the
            // square root and 3 the fixed spacing.
            formation.AddArrangement(new ListLayout());
            formation.AddArrangement(grid);
            formation.AddArrangement(new SquareRootArrangement());
            formation.AddArrangement(new FixedSpacingArrangement(2, 0.5f));
            int rearranged = 0;
            formation.AddRearrangedHandler(f => rearranged++);
            formation.ReplaceAgents(agents, new AffineTransform(1, 0, 0, 1, 100, 100));
            Assert.True(formation.IsActive());
            // The list layout lines the agents up 20 apart along Y, from 60 to 140 and centred on
            // 100, all at X 100.
            Assert.Equal(new[] { 60f, 80f, 100f, 120f, 140f }, agents.Select(a => formation.GetOffset(a).M32).OrderBy(y => y));
            Assert.All(agents, a => Assert.Equal(100f, formation.GetOffset(a).M31));
            formation.SetArrangementIndex(1); // rows of 2, one behind the other
            // Five agents in rows of 2 make three rows: X values 80 and 100 appear twice, and 60
            // once.
            Assert.Equal(new[] { 60f, 80f, 80f, 100f, 100f }, agents.Select(a => formation.GetOffset(a).M31).OrderBy(x => x));
            // Switching to index 3 and then to 2 leaves the square root arrangement active.
            formation.SetArrangementIndex(3);
            formation.SetArrangementIndex(2);
            formation.FaceTowards(new Vector2(100, 200)); // turned a quarter: rows now go along X
            // Rounding absorbs the floating-point error of the quarter turn.
            Assert.Equal(new[] { 80f, 80f, 100f, 100f, 100f }, agents.Select(a => (float)Math.Round(formation.GetOffset(a).M32)).OrderBy(y => y));
            GlobalEvents.RaiseReleasing(agents[0]); // agents[0] is released
            // The released agent leaves and the rest are rearranged; six rearrangements are
            // expected in all by this point.
            Assert.Equal(4, formation.GetAgentCount());
            Assert.Equal(6, rearranged);
            formation.Disband();
            Assert.False(formation.IsActive());
            Assert.Equal(0, formation.GetAgentCount());
        }

        [Fact]
        public void AFormationWithoutThatArrangementSaysSo()
        {
            var formation = new Formation();
            // SetArrangement is expected not to fill the indexed list, so index 0 is refused with
            // ArgumentException.
            formation.SetArrangement(new ListLayout());
            Assert.Throws<ArgumentException>(() => formation.SetArrangementIndex(0));

            Binding[] agents = Enumerable.Range(0, 5).Select(i => Unit(new Vector2(i, 0))).ToArray();
            var unarranged = new Formation();
            unarranged.ReplaceAgents(agents, new AffineTransform(1, 0, 0, 1, 100, 100)); // no arrangement yet: the agents wait for one
            unarranged.AddArrangement(new ListLayout());
            // Adding the first arrangement lays out the waiting agents with the same offsets the
            // list layout gave earlier.
            Assert.Equal(new[] { 60f, 80f, 100f, 120f, 140f }, agents.Select(a => unarranged.GetOffset(a).M32).OrderBy(y => y));
            unarranged.Disband();
        }

        // job 5: missions
        private sealed class Mission : MissionBase
        {
            /// <summary>
            /// Begin and End only set the stage, and each change raises StatusChanged.
            /// </summary>
            public override void Begin() { SetStatus(Stage.Running); }
            public override void End() { SetStatus(Stage.Finished); }
        }

        private sealed class Commands : IBattleCommands
        {
            public readonly List<string> Executed = new List<string>();
            /// <summary>
            /// Only Execute matters to the test; the other members return null or zero.
            /// </summary>
            public SceneManager Bounds { get { return null; } }
            public Vector2 Position { get { return Vector2.Zero; } }
            public Binding Strike(SpatialScene scene, Binding binding, Vector2 from, Vector2 to) { return null; }
            public Role Technique { get { return null; } }
            public Role Finisher { get { return null; } }
            public void Execute(MissionDefinition mission) { Executed.Add(mission.Title); }
        }

        [Fact]
        public void MissionsReportTheirStatusAndTriggersRunOnce()
        {
            var mission = new Mission();
            var seen = new List<Stage>();
            mission.StatusChanged += (m, s) => seen.Add(s);
            mission.Begin();
            mission.End();
            Assert.Equal(new[] { Stage.Running, Stage.Finished }, seen);
            Assert.Equal(Stage.Finished, mission.Status);
            var commands = new Commands();
            var trigger = new TriggerOnce(new MissionDefinition { Title = "hold" });
            // A false condition runs nothing; the first true runs the mission, and later true
            // calls are ignored.
            trigger.Trigger(commands, false);
            trigger.Trigger(commands, true);
            trigger.Trigger(commands, true);
            Assert.Equal(new[] { "hold" }, commands.Executed);
        }

        // job 6: cargo
        [Fact]
        public void ACargoSpaceMakesAnEmptyCargo()
        {
            var space = new CargoSpace(4.0, 2.0);
            Cargo cargo = space.CreateCargo();
            // The created cargo points back to the space that made it and holds no units.
            Assert.Same(space, cargo.space);
            Assert.Empty(cargo.Units());
            var footprint = new Footprint(1.0, 0.5);
            // Occupancy keeps the very footprint instance it was given.
            Assert.Same(footprint, new Occupancy(footprint).footprint);
        }
    }
}
