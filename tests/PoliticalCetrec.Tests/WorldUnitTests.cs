using System;
using System.Collections.Generic;
using System.Threading;
using App.Beams;
using Daldevio.Engine.Resources;
using Game;
using Geometry;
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
            var game = new PoliticalCetrecGame();
            game.RunOneFrame();
            return game;
        }

        private static Binding Spawn(SimulationHost host, string name)
        {
            Binding unit = UnitFactory.BuildUnitDefinition(name).Acquire(host, null);
            unit.Pause();
            return unit;
        }

        [Fact]
        public void HostStartsItsContextAndDisposeStopsIt()
        {
            var host = new SimulationHost();
            SceneManager context = host.GetWorld();
            Assert.True(context.IsRunning);
            Assert.NotNull(host.GetScheduler());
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
                Func<string, UnitCallback> note = what => b => { if (b.Listener == scout) seen.Add(what); };
                UnitCallback loaded = note("loaded"), activated = note("activated"),
                    released = note("released"), disposed = note("disposed");
                GlobalEvents.AddLoaded(loaded); GlobalEvents.AddUpdated(activated);
                GlobalEvents.AddResized(released); GlobalEvents.AddDisposed(disposed);
                try
                {
                    Binding unit = scout.Acquire(host, null);
                    Assert.Same(scout, unit.Listener);
                    unit.Registry.AddDestroyedListener(b => seen.Add("unit activated"));
                    unit.Pause();
                    Assert.True(unit.IsActive());

                    unit.Release();
                    Assert.Equal(new[] { "loaded", "activated", "unit activated" }, seen);
                    host.GetWorld().ProcessFrame();
                    Assert.Equal(new[] { "loaded", "activated", "unit activated", "released", "disposed" }, seen);
                    Assert.False(unit.IsActive());
                }
                finally
                {
                    GlobalEvents.RemoveLoaded(loaded); GlobalEvents.RemoveUpdated(activated);
                    GlobalEvents.RemoveResized(released); GlobalEvents.RemoveDisposed(disposed);
                }
                Assert.Throws<KeyNotFoundException>(() => UnitFactory.BuildUnitDefinition("NoSuchUnit"));
            }
        }

        [Fact]
        public void StartSpawnsTheDefinedUnitsWithTheirModelPlacedInTheScene()
        {
            using (PoliticalCetrecGame game = RunGame())
            {
                Assert.Equal(2, game.Units.Count);
                foreach (Binding unit in game.Units)
                {
                    Assert.True(unit.IsActive());
                    Assert.Same(unit, unit.Filter.Owner());
                    Actor actor = unit.Tracker.Second;
                    Assert.Same(actor, unit.GetProperties()[Actor.SharedIds]);
                    Assert.NotEqual((ushort)65535, actor.SpatialId);
                    Assert.NotNull(actor.GetMesh());
                }
            }
        }

        [Fact]
        public void DamageLowersHealthAndAtZeroDestroysAndReleasesTheUnit()
        {
            using (RunGame())
            using (var host = new SimulationHost())
            {
                Binding unit = Spawn(host, "Scout");
                IUnitHandle health = unit.Clock;
                var changes = new List<float>();
                int destroyed = 0;
                health.Damaged += (t, now, before) => changes.Add(before - now);
                health.Destroyed += t => destroyed++;

                health.Restore(20f);
                Assert.Equal(health.Health - 20f, health.Mana);
                Assert.Equal(0, destroyed);

                health.Restore(1000f);
                Assert.Equal(new[] { 20f, health.Health - 20f }, changes);
                Assert.False(health.IsAlive);
                Assert.Equal(1, destroyed);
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
                SimulationHost.InitializeRandom();
                Binding source = Spawn(host, "Scout"), target = Spawn(host, "Tank");
                Binding hitTarget = null;
                Action<Binding, Binding, Projectile> onHit = (s, t, p) => hitTarget = t;
                Projectile.Hit += onHit;
                try
                {
                    var projectile = new Projectile(null, 1f, new FloatRange(5f, 10f), 1f);
                    Locator locator = default(Locator);
                    projectile.Apply(source, target, ref locator);
                    Assert.Same(target, hitTarget);
                    float lost = target.Clock.Health - target.Clock.Mana;
                    Assert.InRange(lost, 5f, 10f);
                    Assert.Equal(source.Clock.Health, source.Clock.Mana);
                }
                finally
                {
                    Projectile.Hit -= onHit;
                }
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
            Assert.Throws<ArgumentException>(() => UnitFactory.RegisterComponentType(new ShieldComponent()));
        }

        [Fact]
        public void ModelInstanceMatchGivesTheUnitPairOfItsTransform()
        {
            using (PoliticalCetrecGame game = RunGame())
            {
                SkeletonResource skeleton = game.Content.Load<ContentResource>("PlaceholderModel").Skeleton;
                skeleton.Initialize(game.GraphicsDevice);
                var instance = new ModelInstance(skeleton);
                IUnitPair pair = instance.Match(new EntityEvents());
                Assert.Same(instance, pair.First);
                Assert.NotNull(pair.Second);
            }
        }
    }
}
