/*
 * Checks collision layers end to end. Boxes are linked into EntityLinks layers that share one
 * UpdateScheduler, and overlapping boxes are reported to each other through their collision
 * handlers. Every check moves boxes or changes links, runs Frame, then reads what each box was
 * told. Frame clears the Touched lists, invokes the scheduler's non-public Flush by reflection,
 * then runs the Physics phase, so the queued link changes are applied before pairs are reported.
 * The last test drives a SweepAndPrune directly and compares it with a brute-force overlap count.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Geometry;
using Microsoft.Xna.Framework;
using Xunit;

namespace PoliticalCetrec.Tests
{
    /// <summary>Issue 5: entities in a collision layer report their overlapping pairs.</summary>
    [Collection("CollisionLayer")]
    public class CollisionLayerTests
    {
        /// <summary>
        /// A square entity centred on Position with half-size half and zero velocity. Its handler
        /// records every entity it is called with.
        /// </summary>
        private sealed class Box : Entity
        {
            public Vector2 Position;
            public readonly List<Entity> Touched = new List<Entity>();
            private readonly float half;

            public Box(float x, float y, float half = 1f)
            {
                Position = new Vector2(x, y);
                this.half = half;
            }

            public override Vector2 Origin { get { return Position; } set { Position = value; } }
            public override Vector2 Velocity { get { return Vector2.Zero; } }
            /// <summary>
            /// The shape is rebuilt from Position on each read, so assigning Position is enough to
            /// move the box for the next frame.
            /// </summary>
            public override AABox2 Shape { get { return new AABox2(Position.X, Position.Y, half); } }
            public override AffineTransform Transform { get; set; }

            public override Action<Entity> GetCollisionHandler(Entity other, Action<Entity> fallback)
            {
                // The handler ignores other and fallback and appends the entity it receives, so
                // Touched lists every report this box got in the current frame.
                return e => Touched.Add(e);
            }

            /// <summary>
            /// Lets a test raise the entity's destruction through the protected OnDestroyed.
            /// </summary>
            public void Destroy()
            {
                OnDestroyed();
            }
        }

        /// <summary>
        /// Looked up by name as a private instance method. If Flush is renamed, GetMethod returns
        /// null and Frame fails on Invoke.
        /// </summary>
        private static readonly MethodInfo flush = typeof(UpdateScheduler).GetMethod("Flush", BindingFlags.NonPublic | BindingFlags.Instance);

        // One frame of the scheduler as the scene runs it: the handlers queued until then are flushed in,
        // the physics phase raises the layers' nodes (each broadphase catches up and its links are notified).
        private static void Frame(UpdateScheduler scheduler, params Box[] boxes)
        {
            // Cleared first so Touched holds only this frame's reports. Pairs that persist are
            // reported again each frame: in the second test, a receives c in both frames.
            foreach (var box in boxes)
            {
                box.Touched.Clear();
            }

            flush.Invoke(scheduler, null);
            scheduler.RunPhase(UpdateScheduler.UpdatePhase.Physics);
        }

        [Fact]
        public void BoxesThatComeToOverlapArePairedAndUnpairedWhenTheyPart()
        {
            var scheduler = new UpdateScheduler();
            var layer = new EntityLinks(scheduler);
            var a = new Box(0, 0);
            var b = new Box(5, 0);
            var c = new Box(0, 5);
            layer.Link(a);
            layer.Link(b);
            layer.Link(c);
            Frame(scheduler, a, b, c);
            Assert.Empty(a.Touched);

            // With half-size 1, b spans x 0.5..2.5 and y -0.5..1.5, which overlaps a's -1..1
            // square. c spans y 4..6 and stays apart.
            b.Position = new Vector2(1.5f, 0.5f);
            Frame(scheduler, a, b, c);
            Assert.Equal(new Entity[] { b }, a.Touched);
            Assert.Equal(new Entity[] { a }, b.Touched);
            Assert.Empty(c.Touched);

            // b now spans y 2..4. It leaves a, whose y range ends at 1, and meets c at exactly y =
            // 4, so boxes whose edges touch count as a pair.
            b.Position = new Vector2(1.5f, 3f);
            Frame(scheduler, a, b, c);
            Assert.Empty(a.Touched);
            Assert.Equal(new Entity[] { b }, c.Touched);
        }

        [Fact]
        public void UnlinkingOrDestroyingAnEntityRemovesItsPairs()
        {
            var scheduler = new UpdateScheduler();
            var layer = new EntityLinks(scheduler);
            // b spans x 0..2 and c spans x -2..0, so each overlaps a, and b and c also touch at x
            // = 0.
            var a = new Box(0, 0);
            var b = new Box(1, 0);
            var c = new Box(-1, 0);
            var late = new Box(0, 1);
            layer.Link(a);
            layer.Link(b);
            layer.Link(c);
            Frame(scheduler, a, b, c);
            Assert.Equal(2, a.Touched.Count);

            layer.Unlink(b);
            // A link and an unlink queued in the same frame cancel out, so late is never paired.
            layer.Link(late);
            layer.Unlink(late); // unlinked before it was ever added
            Frame(scheduler, a, b, c, late);
            Assert.Equal(new Entity[] { c }, a.Touched);
            Assert.Null(b.LayerKey);
            Assert.Empty(late.Touched);

            // Destroying c drops its pair with a, so neither side hears of the other in the next
            // frame.
            c.Destroy();
            Frame(scheduler, a, b, c);
            Assert.Empty(a.Touched);
            Assert.Empty(c.Touched);
        }

        [Fact]
        public void AProxyFollowsItsTargetsLayer()
        {
            var scheduler = new UpdateScheduler();
            var first = new EntityLinks(scheduler);
            var second = new EntityLinks(scheduler);
            var target = new Box(0, 0);
            var other = new Box(10, 0);
            first.Link(target);
            second.Link(other);
            var proxy = new ProxyEntity();
            proxy.Behavior = new Motion { Speed = 2f };
            // The proxy takes its target's layer as its own LayerKey at once, before any frame has
            // run.
            proxy.AttachTarget(target);
            Assert.Same(first, proxy.LayerKey);

            first.Unlink(target);
            Assert.Null(proxy.LayerKey);
            // Moved before linking so that target (x 8..10) overlaps other (x 9..11) in the second
            // layer.
            target.Position = new Vector2(9, 0);
            second.Link(target);
            Assert.Same(second, proxy.LayerKey);
            // other receives the proxy as well as the target, so the proxy takes part in the pairs
            // of the layer its target moved to.
            Frame(scheduler, target, other);
            Assert.Contains(proxy, other.Touched);
            Assert.Contains(target, other.Touched);
        }

        [Fact]
        public void TwoLayersKeepTheirQueuedChangesApart()
        {
            var scheduler = new UpdateScheduler();
            var first = new EntityLinks(scheduler);
            var second = new EntityLinks(scheduler);
            var a = new Box(0, 0);
            var b = new Box(1, 0);
            var c = new Box(0, 0);
            var d = new Box(1, 0);
            first.Link(a);
            first.Link(b);
            second.Link(c);
            second.Link(d);
            // Runs with no boxes listed only to apply the four links.
            Frame(scheduler);

            first.Unlink(b);
            second.Unlink(c);
            // e spans x -2..0. It touches a, and it touches b and d at x = 0.
            var e = new Box(-1, 0);
            first.Link(e);
            Frame(scheduler, a, d, e);
            // e hears only from a: b was unlinked from the same layer in this frame, and d, though
            // touching e, sits in the other layer.
            Assert.Equal(new Entity[] { a }, e.Touched);
            Assert.Empty(d.Touched);
        }

        [Fact]
        public void PairsStayEqualToTheOverlappingBoxesAsManyBoxesMove()
        {
            // A fixed seed keeps the positions, sizes and moves the same on every run.
            var random = new Random(5);
            var broadPhase = new SweepAndPrune();
            var added = 0;
            // added counts PairAdded minus PairRemoved, so it equals the live pairs only if each
            // added pair is removed exactly once.
            broadPhase.PairAdded += (x, y) => added++;
            broadPhase.PairRemoved += (x, y) => added--;
            var boxes = new Box[150];
            for (var i = 0; i < boxes.Length; ++i)
            {
                boxes[i] = new Box(random.Next(40), random.Next(40), 1 + random.Next(3));
                broadPhase.AddProxy(boxes[i]);
            }

            for (var step = 0; step < 10; ++step)
            {
                broadPhase.ProcessPendingUpdates();
                Assert.True(broadPhase.IsSorted());
                var overlapping = 0;
                for (var i = 0; i < boxes.Length; ++i)
                {
                    for (var j = i + 1; j < boxes.Length; ++j)
                    {
                        var first = boxes[i].Shape;
                        var second = boxes[j].Shape;
                        // Inclusive comparisons, so boxes whose edges touch count as overlapping,
                        // as in the layer tests.
                        var overlaps = first.Left <= second.Right && second.Left <= first.Right && first.Top <= second.Bottom && second.Top <= first.Bottom;
                        Assert.Equal(overlaps, broadPhase.ContainsPair(boxes[i], boxes[j]));
                        overlapping += overlaps ? 1 : 0;
                    }
                }

                Assert.Equal(overlapping, broadPhase.PairCount);
                Assert.Equal(overlapping, added);
                // At step 5 the first 20 boxes are queued for removal. The next
                // ProcessPendingUpdates must drop them and all their pairs.
                if (step == 5)
                {
                    for (var i = 0; i < 20; ++i)
                    {
                        broadPhase.QueueProxyRemoval(boxes[i]);
                    }

                    Assert.Equal(20, broadPhase.RemovedCount);
                    // Trims the array so the brute-force count covers only the 130 boxes still in
                    // the broadphase.
                    boxes = boxes[20..];
                }

                foreach (var box in boxes)
                {
                    // Next(-3, 4) excludes 4, so each axis moves by -3 to 3.
                    box.Position += new Vector2(random.Next(-3, 4), random.Next(-3, 4));
                }
            }

            broadPhase.Dispose();
        }
    }
}
