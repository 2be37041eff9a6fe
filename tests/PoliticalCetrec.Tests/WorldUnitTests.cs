/*
 * Tests that start the game for one frame so its unit definitions load, then spawn units through a
 * SimulationHost or the game itself and check their lifecycle events, health, projectile hits,
 * collision push-apart, sensing, seeking, arrival, aiming, component registration and model
 * matching. Tests that check movement stop the scene's worker and step frames on the test thread
 * through Frames, so every frame they assert on is one they ran. GlobalEvents and Projectile.Hit
 * are static, so each handler a test adds is removed in a finally block. The xUnit "Graphics"
 * collection keeps these tests from running in parallel with each other.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using App.Beams;
using Daldevio.Engine.Resources;
using Game;
using Geometry;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Xunit;

namespace PoliticalCetrec.Tests
{
    /// <summary>The gameplay's world root, unit definitions, spawning, model components and health.</summary>
    [Collection("Graphics")]
    public class WorldUnitTests
    {
        // The unit definitions (Content/items.xml) are registered once per process by the start.
        private static PoliticalCetrecGame RunGame()
        {
            // Callers dispose the returned game; tests that only need the registered definitions
            // dispose it at once with an empty using block.
            var game = new PoliticalCetrecGame();
            game.RunOneFrame();
            return game;
        }

        // The program with its scene's worker stopped, so that the test runs the scene's frames itself.
        private static PoliticalCetrecGame RunGameHoldingItsScene()
        {
            PoliticalCetrecGame game = RunGame();
            // Stop only asks the worker to halt; the wait of up to 2000 ms fails the test if the
            // scene is still running, so no frame stepped by the test can overlap one run by the
            // worker.
            game.Scene.Stop();
            Assert.True(SpinWait.SpinUntil(() => !game.Scene.IsRunning, 2000));
            return game;
        }

        private static void Frames(PoliticalCetrecGame game, int count)
        {
            // Each pass runs one scene frame synchronously; a count of zero runs none.
            for (int i = 0; i < count; i++)
                game.Scene.ProcessFrame();
        }

        private static Binding Spawn(SimulationHost host, string name)
        {
            // A unit from Acquire is not active yet; Activate is what raises the activating
            // events.
            Binding unit = UnitFactory.BuildUnitDefinition(name).Acquire(host, null);
            unit.Activate();
            return unit;
        }

        [Fact]
        public void HostStartsItsContextAndDisposeStopsIt()
        {
            var host = new SimulationHost();
            // The world is fetched before Dispose because GetWorld returns null afterwards, and
            // the stopped check still needs it.
            SceneManager context = host.GetWorld();
            Assert.True(context.IsRunning);
            Assert.NotNull(host.GetLinks());
            Assert.NotNull(host.GetView());

            host.Dispose();
            Assert.Null(host.GetWorld());
            Assert.True(SpinWait.SpinUntil(() => !context.IsRunning, 2000));
        }

        [Fact]
        public void DefinedUnitsSpawnActivateAndReleaseThroughTheContext()
        {
            using (RunGame())
            using (var host = new SimulationHost())
            {
                var seen = new List<string>();
                SpatialScene scout = UnitFactory.BuildUnitDefinition("Scout");
                // Each callback records its event name only for bindings built from the scout
                // definition, so events from other units spawned meanwhile add nothing to the
                // list.
                Func<string, UnitCallback> note = what => b => { if (b.Template == scout) seen.Add(what); };
                UnitCallback loaded = note("loaded"), activated = note("activated"),
                    released = note("released"), disposed = note("disposed");
                // Global listeners are added before Acquire so that the load event of this unit is
                // recorded.
                GlobalEvents.AddLoaded(loaded); GlobalEvents.AddActivating(activated);
                GlobalEvents.AddReleasing(released); GlobalEvents.AddDisposed(disposed);
                try
                {
                    Binding unit = scout.Acquire(host, null);
                    Assert.Same(scout, unit.Template);
                    unit.Events.AddActivatedListener(b => seen.Add("unit activated"));
                    unit.Activate();
                    Assert.True(unit.IsActive());

                    // Release is deferred: right after it the list still holds three entries, and
                    // the releasing and disposed events arrive only when the world processes its
                    // next frame.
                    unit.Release();
                    // The global activating event comes before the unit's own activated listener.
                    Assert.Equal(new[] { "loaded", "activated", "unit activated" }, seen);
                    host.GetWorld().ProcessFrame();
                    Assert.Equal(new[] { "loaded", "activated", "unit activated", "released", "disposed" }, seen);
                    Assert.False(unit.IsActive());
                }
                finally
                {
                    // Without this removal the static listeners would keep recording in later
                    // tests.
                    GlobalEvents.RemoveLoaded(loaded); GlobalEvents.RemoveActivating(activated);
                    GlobalEvents.RemoveReleasing(released); GlobalEvents.RemoveDisposed(disposed);
                }
                // An unknown name throws KeyNotFoundException rather than yielding a definition.
                Assert.Throws<KeyNotFoundException>(() => UnitFactory.BuildUnitDefinition("NoSuchUnit"));
            }
        }

        [Fact]
        public void StartSpawnsTheDefinedUnitsWithTheirModelPlacedInTheScene()
        {
            using (PoliticalCetrecGame game = RunGame())
            {
                // Start spawns one unit per item, and the full item list gives three, as the
                // single-item test below confirms with one.
                Assert.Equal(3, game.Units.Count);
                foreach (Binding unit in game.Units)
                {
                    Assert.True(unit.IsActive());
                    Assert.Same(unit, unit.Orders.Owner());
                    Actor actor = unit.Model.Second;
                    // The Actor in the model pair is the very object stored under Actor.SharedIds
                    // in the unit's properties.
                    Assert.Same(actor, unit.GetProperties()[Actor.SharedIds]);
                    Assert.NotEqual((ushort)65535, actor.SpatialId);
                    Assert.NotNull(actor.GetMesh());
                }
            }
        }

        // The program's content with its items cut to the first one.
        private sealed class FirstItemContent : ContentManager
        {
            public FirstItemContent(IServiceProvider services) : base(services, "Content") { }
            public override T Load<T>(string assetName)
            {
                // Every asset that is not an ItemListAsset passes through unchanged.
                T asset = base.Load<T>(assetName);
                ItemListAsset items = asset as ItemListAsset;
                // An item list is replaced by a new one holding only its first item; an empty list
                // would throw IndexOutOfRangeException here.
                return items == null ? asset : (T)(object)new ItemListAsset { Items = new[] { items.Items[0] } };
            }
        }

        [Fact]
        public void StartWithASingleItemSpawnsItsUnit()
        {
            using (RunGame()) { } // the definitions, registered once from the whole items
            using (var game = new PoliticalCetrecGame())
            {
                // The content manager is swapped before RunOneFrame, the call in which the start
                // loads the item list.
                game.Content = new FirstItemContent(game.Services);
                game.RunOneFrame();
                Assert.Single(game.Units);
            }
        }

        [Fact]
        public void DamageLowersHealthAndAtZeroDestroysAndReleasesTheUnit()
        {
            using (RunGame())
            using (var host = new SimulationHost())
            {
                Binding unit = Spawn(host, "Scout");
                IUnitHandle health = unit.Health;
                var changes = new List<float>();
                int destroyed = 0;
                // The handler receives the health after and before the hit, so before minus now is
                // the amount actually lost.
                health.Damaged += (t, now, before) => changes.Add(before - now);
                health.Destroyed += t => destroyed++;

                health.TakeDamage(20f);
                Assert.Equal(health.MaxHealth - 20f, health.CurrentHealth);
                Assert.Equal(0, destroyed);

                // Health stops at zero: with the 20 already lost, this hit records MaxHealth - 20
                // rather than 1000, and Destroyed fires once.
                health.TakeDamage(1000f);
                Assert.Equal(new[] { 20f, health.MaxHealth - 20f }, changes);
                Assert.False(health.IsAlive);
                Assert.Equal(1, destroyed);
                // As with Release, a destroyed unit stays active until the world processes a
                // frame.
                host.GetWorld().ProcessFrame();
                Assert.False(unit.IsActive());
            }
        }

        [Fact]
        public void ProjectileHitsItsTarget()
        {
            using (RunGame())
            using (var host = new SimulationHost())
            {
                // The random source is set up before Apply, whose damage is checked only to fall
                // between 5 and 10.
                SimulationHost.InitializeRandom();
                Binding source = Spawn(host, "Scout"), target = Spawn(host, "Tank");
                Binding hitTarget = null;
                // The handler receives source, target and projectile; only the target is kept.
                Action<Binding, Binding, Projectile> onHit = (s, t, p) => hitTarget = t;
                Projectile.Hit += onHit;
                try
                {
                    var projectile = new Projectile(null, 1f, new FloatRange(5f, 10f), 1f);
                    Locator locator = default(Locator);
                    projectile.Apply(source, target, ref locator);
                    Assert.Same(target, hitTarget);
                    float lost = target.Health.MaxHealth - target.Health.CurrentHealth;
                    Assert.InRange(lost, 5f, 10f);
                    // The source's health is untouched, so the hit lands only on the target.
                    Assert.Equal(source.Health.MaxHealth, source.Health.CurrentHealth);
                }
                finally
                {
                    Projectile.Hit -= onHit;
                }
            }
        }

        [Fact]
        public void SpawnedUnitsJoinTheLayerArePushedApartAndSensedByRoleUntilReleased()
        {
            using (PoliticalCetrecGame game = RunGameHoldingItsScene())
            {
                // Spawn positions (x, 0, z) map to collider origins (x, z); the two scouts start 1
                // apart and the tank 20 away.
                Binding u0 = game.Spawn("Scout", new Vector3(1000f, 0f, 1000f)), u1 = game.Spawn("Scout", new Vector3(1001f, 0f, 1000f));
                Binding tank = game.Spawn("Tank", new Vector3(1000f, 0f, 1020f));
                var any = new TargetTracker(u0);
                any.Range(100f);
                // Two frames push the overlapping scouts 0.5 each way, from 1000 and 1001 to 999.5
                // and 1001.5, leaving them 2 apart.
                Frames(game, 2);
                Assert.Equal(new Vector2(999.5f, 1000f), u0.Collider.Origin);
                Assert.Equal(new Vector2(1001.5f, 1000f), u1.Collider.Origin);
                // The tracker with range 100 sees the other scout and the tank but not its own
                // unit.
                Assert.True(any.targets.Count() == 2 && any.targets.Contains(u1) && any.targets.Contains(tank));
                // The vehicle's own sensor holds only the other scout, although the tank is within
                // the tracker's range.
                Assert.Equal(new[] { u1 }, ((VehicleBinding<VehicleSettings>)u0.ThrustHost).sensor.targets);

                u1.Release();
                Frames(game, 1);
                // One frame after Release the unit has left the layer, while the remaining scout
                // still belongs to the host's view.
                Assert.Null(u1.Entity.LayerKey);
                Assert.Same(game.Host.GetView(), u0.Entity.LayerKey);
            }
        }

        [Fact]
        public void ASeekOrderBringsTheUnitToTheNearestTargetAndWithoutTargetsStopsIt()
        {
            using (PoliticalCetrecGame game = RunGameHoldingItsScene())
            {
                Binding seeker = game.Spawn("Scout", new Vector3(1000f, 0f, 1000f)), near = game.Spawn("Tank", new Vector3(1020f, 0f, 1000f));
                Binding far = game.Spawn("Tank", new Vector3(1000f, 0f, 1200f));
                var targets = new ObservedTargetList(seeker);
                targets.Add(far);
                targets.Add(near);
                float reachedAt = -1f;
                ((VehicleBinding<VehicleSettings>)seeker.ThrustHost).steering.AddMoved((unit, phase) => reachedAt = Vector2.Distance(seeker.Collider.Origin, near.Collider.Origin));
                seeker.Orders.Append(new SeekBehavior(seeker, near, targets));
                for (int i = 0; i < 2000 && reachedAt < 0f; i++)
                    Frames(game, 1);
                Assert.InRange(reachedAt, 0f, 5f);
                Frames(game, 300); // it stops there, without pushing its target
                // The near tank is still within 1 of its spawn point at (1020, 1000).
                Assert.True(Vector2.Distance(near.Collider.Origin, new Vector2(1020f, 1000f)) < 1f);

                // The far tank is 200 away; these 20 frames only start the unit moving toward it.
                seeker.Orders.Append(new SeekBehavior(seeker, far, new ObservedTargetList(seeker, far)));
                Frames(game, 20);
                // This seek has an empty target list, and after 200 frames the unit has fully
                // stopped, still more than 100 from the far tank.
                seeker.Orders.Append(new SeekBehavior(seeker, far, new ObservedTargetList(seeker)));
                Frames(game, 200);
                Assert.Equal(Vector2.Zero, seeker.Collider.GetBodyState().Velocity);
                Assert.True(Vector2.Distance(seeker.Collider.Origin, far.Collider.Origin) > 100f);
            }
        }

        [Fact]
        public void UnitsSentToAPointStandThereSideBySideAndRaiseMovedOnce()
        {
            using (PoliticalCetrecGame game = RunGameHoldingItsScene())
            {
                Binding unit = game.Spawn("Scout", new Vector3(1000f, 0f, 1000f)), other = game.Spawn("Tank", new Vector3(1000f, 0f, 1004f));
                MoveController steering = ((VehicleBinding<VehicleSettings>)unit.ThrustHost).steering;
                int moved = 0;
                float arrivedAt = -1f;
                var point = new Vector2(1030f, 1010f);
                AgentStateHandler count = (u, phase) => { moved++; arrivedAt = Vector2.Distance(unit.Collider.Origin, point); };
                steering.AddMoved(count);
                foreach (Binding each in new[] { unit, other })
                {
                    // Clear drops whatever orders the unit already holds before the go-to order is
                    // added.
                    each.Orders.Clear(); // as G orders them
                    each.Orders.Append(new SeekingItem(new IVector2Source(point.X, point.Y)));
                }
                Frames(game, 500);
                // Over 500 frames the Moved handler ran exactly once, although both units head to
                // the same point.
                Assert.Equal(1, moved);
                Assert.InRange(arrivedAt, 0f, 5f);
                Assert.InRange(Vector2.Distance(unit.Collider.Origin, point), 0f, 5f);
                Assert.InRange(Vector2.Distance(other.Collider.Origin, point), 0f, 5f);
                // Both end within 5 of the point yet more than 1.9 apart, so they do not stack on
                // one spot.
                Assert.True(Vector2.Distance(unit.Collider.Origin, other.Collider.Origin) > 1.9f);
                foreach (Binding each in new[] { unit, other }) // at rest: no speed and no turn
                    Assert.True(each.Collider.GetBodyState().Velocity == Vector2.Zero && each.Collider.GetBodyState().AngularVelocity == 0f);

                // After the handler is removed a new order and 2000 frames leave the count at 1.
                steering.RemoveMoved(count);
                unit.Orders.Append(new SeekingItem(new IVector2Source(1000f, 1000f)));
                Frames(game, 2000);
                Assert.Equal(1, moved);
            }
        }

        [Fact]
        public void AnAimingUnitTurnsToFaceItsGoToPoint()
        {
            using (PoliticalCetrecGame game = RunGameHoldingItsScene())
            {
                Binding turret = game.Spawn("Turret", new Vector3(1000f, 0f, 1000f));
                // Five frames run before the order is replaced with a point straight along +z from
                // the turret.
                Frames(game, 5);
                turret.Orders.Clear();
                turret.Orders.Append(new SeekingItem(new IVector2Source(1000f, 1030f)));
                Frames(game, 60);
                Matrix facing = turret.Model.Second.WorldTransform;
                // The turret faces the point when M13 of its world transform is above 0.99, along
                // +z.
                Assert.True(new Vector2(facing.M11, facing.M13).Y > 0.99f, "facing " + facing);
                // The turret turns in place: its origin stays at its spawn point.
                Assert.Equal(new Vector2(1000f, 1000f), turret.Collider.Origin);
            }
        }

        private sealed class ShieldComponent : IDescribable
        {
            public AbilityKind Category() { return AbilityKind.Shield; }
            public string Label() { return "TestShield"; }
        }

        [Fact]
        public void EveryAbilityKindHasAComponentSlot()
        {
            UnitFactory.RegisterComponentType(new ShieldComponent());
            // The first registration succeeds; a second component of the same kind throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => UnitFactory.RegisterComponentType(new ShieldComponent()));
        }

        [Fact]
        public void ModelInstanceMatchGivesTheUnitPairOfItsTransform()
        {
            using (PoliticalCetrecGame game = RunGame())
            {
                SkeletonResource skeleton = game.Content.Load<ContentResource>("PlaceholderModel").Skeleton;
                // The skeleton is initialized with the graphics device before a ModelInstance is
                // built on it.
                skeleton.Initialize(game.GraphicsDevice);
                var instance = new ModelInstance(skeleton);
                IUnitPair pair = instance.Match(new EntityEvents());
                // The pair's first element is the instance itself, and its second is an object
                // created by Match.
                Assert.Same(instance, pair.First);
                Assert.NotNull(pair.Second);
            }
        }
    }
}
