/*
 * Drives the scene runtime through its public calls and checks the results frame by frame. A
 * RunningScene starts a SceneManager with a wait handle that each frame's end is expected to set.
 * A test therefore queues a frame, blocks until it ends, and then reads counters, transforms and
 * the logs its lambdas collected. The tests cover the frame pump and its worker thread, the timing
 * of phase handlers, one-shot and periodic actions, and actors with their world transforms and
 * culling. They also cover two spatial indexes, one of them read through reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using App.Beams;
using Geometry;
using Microsoft.Xna.Framework;
using Xunit;
using Phase = Geometry.UpdateScheduler.UpdatePhase;
using SceneNode = Geometry.SceneNode;

namespace PoliticalCetrec.Tests
{
    /// <summary>The scene runtime: frame pump, phased updates, timed actions, actors.
    /// In the Graphics collection: every game makes a SceneManager, which resets the static actor index.</summary>
    [Collection("Graphics")]
    public class SceneRuntimeTests
    {
        /// <summary>A started SceneManager; Frame() pumps one frame and waits for its end.</summary>
        private sealed class RunningScene : IDisposable
        {
            public readonly SceneManager Scene = new SceneManager();
            /// <summary>
            /// Auto-reset, so each wait consumes one frame end and the next Frame call waits for a
            /// new one.
            /// </summary>
            private readonly AutoResetEvent frameDone = new AutoResetEvent(false);

            /// <summary>
            /// The handle is added before Start, so it is in place for the first frame.
            /// </summary>
            public RunningScene() { Scene.AddWaitHandle(frameDone); Scene.Start(); }

            /// <summary>
            /// Queues one frame and blocks the test thread up to five seconds for the frame-end
            /// signal; a timeout fails the test instead of hanging it.
            /// </summary>
            public void Frame() { Scene.QueueFrame(); Assert.True(frameDone.WaitOne(5000), "frame did not end"); }

            /// <summary>
            /// Runs at the end of each using block, so the scene is stopped even when an assertion
            /// inside failed.
            /// </summary>
            public void Dispose() { Scene.Stop(); }
        }

        /// <summary>
        /// Fixed 640 by 480 size for the view host in the culling test.
        /// </summary>
        private sealed class Size : IEffect { public float Width => 640f; public float Height => 480f; }

        [Fact]
        public void FramePumpRunsQueuedBehaviorOnItsWorkerAndStops()
        {
            using (var run = new RunningScene())
            {
                Assert.True(run.Scene.IsActive);
                // A started scene is expected to report pending work before any frame is queued,
                // and none shortly after Stop.
                Assert.True(run.Scene.HasPendingWork);
                Tick before = run.Scene.FrameCounter;
                Thread ranOn = null;
                // The behavior records the thread it ran on, so the test can tell it ran on the
                // scene's worker and not on the caller.
                run.Scene.QueueBehavior(() => ranOn = Thread.CurrentThread);

                run.Frame();

                // One frame advances the counter by exactly one interval.
                Assert.Equal(before + TickInterval.One, run.Scene.FrameCounter);
                Assert.NotNull(ranOn);
                Assert.NotSame(Thread.CurrentThread, ranOn);
                run.Scene.Stop();
                Assert.False(run.Scene.IsActive);
                // Pending work may still drain after Stop returns, so the test polls for up to
                // five seconds instead of checking once.
                Assert.True(SpinWait.SpinUntil(() => !run.Scene.HasPendingWork, 5000));
            }
        }

        [Fact]
        public void PhaseHandlersRunInOrderAndJoinOrLeaveAtTheFrameEnd()
        {
            using (var run = new RunningScene())
            {
                var node = new SceneNode(run.Scene.Bounds());
                var seen = new List<Phase>();
                // One handler per phase, each capturing its own copy p, so the list shows the
                // order in which the phases run.
                foreach (Phase phase in Enum.GetValues(typeof(Phase)))
                {
                    Phase p = phase;
                    node.AddHandler(p, sender => seen.Add(p));
                }
                // Handlers join at the frame end, so the first frame runs none of them and the
                // second runs them all in the order asserted below.
                run.Frame();
                Assert.Empty(seen);
                run.Frame();
                Assert.Equal(new[] { Phase.Input, Phase.Physics, Phase.Logic, Phase.Animation, Phase.Render, Phase.Ui }, seen);

                var other = new SceneNode(run.Scene.Bounds());
                int logic = 0, physics = 0;
                SceneNode.NodeHandler onLogic = sender => logic++;
                other.AddHandler(Phase.Logic, onLogic);
                other.PhysicsUpdate += sender => physics++;
                // Trace: this frame only takes the new handlers in; the next runs logic and
                // physics (1, 1); the removed Logic handler stays through the frame after (2, 2);
                // after Release physics still runs once more (3), and the last frame runs neither.
                run.Frame();
                run.Frame();
                other.RemoveHandler(Phase.Logic, onLogic);
                run.Frame();
                other.Release();
                run.Frame();
                run.Frame();
                Assert.Equal(2, logic);
                Assert.Equal(3, physics);
            }
        }

        [Fact]
        public void ScheduledActionFiresAtItsFrameAndPeriodicOneRepeats()
        {
            using (var run = new RunningScene())
            {
                var node = new SceneNode(run.Scene.Bounds());
                // The one-shot action is registered on the node and scheduled by its key with a
                // zero interval, so it fires once, at its due frame.
                var once = new ScheduledAction();
                var fired = new List<ulong>();
                once.AddHandler((agent, data) => fired.Add(run.Scene.FrameCounter.Value));
                node.AddAction(once);
                AgentActionSchedule schedule = run.Scene.ScheduleTask(SceneManager.ActorGroup.Static, Id<AgentActionSchedule>.Create(), node, null);
                // Due three frames from now, well inside the six frames run below.
                Tick due = run.Scene.FrameCounter + new TickInterval(3L);
                schedule.Schedule(node.Find(once.Key), due, TickInterval.Zero);
                schedule.SetEnabled(true);

                AgentActionSchedule periodic = run.Scene.ScheduleTask(SceneManager.ActorGroup.None, Id<AgentActionSchedule>.Create(), node, null);
                Tick start = run.Scene.FrameCounter + TickInterval.One;
                var beats = new List<ulong>();
                // Repeats every two frames from the next frame, so six frames reach start, start+2
                // and start+4.
                periodic.CreateAction(start, new TickInterval(2L)).AddHandler((agent, data) => beats.Add(run.Scene.FrameCounter.Value));
                periodic.CreateAction(start + new TickInterval(5L), TickInterval.Zero); // an action due later on the same schedule does not hold the periodic one back
                periodic.SetEnabled(true);

                for (int i = 0; i < 6; i++) run.Frame();

                Assert.Equal(new[] { due.Value }, fired);
                Assert.Equal(new[] { start.Value, start.Value + 2, start.Value + 4 }, beats);
            }
        }

        [Fact]
        public void StepsOfAnAgentScheduleSetSumTheirIntervalsAndRaiseTheirActions()
        {
            // Runs without a scene: the node only needs an UpdateScheduler, and no frame is
            // pumped.
            var node = new SceneNode(new UpdateScheduler());
            var first = new ScheduledAction();
            var second = new ScheduledAction();
            SceneNode raisedWith = null;
            second.AddHandler((agent, data) => raisedWith = agent);
            node.AddAction(first);
            node.AddAction(second);
            var steps = new AgentScheduleSet(node, null);
            steps.AddStep(first.Key, new TickInterval(2L));
            steps.AddStep(second.Key, new TickInterval(3L));

            var sequence = new ScheduledActionCollection(steps);
            var set = new ScheduledActionSet();
            set.AddSequence(sequence);
            // set[0][1] is the second step of the first sequence, the one built on second, and
            // executing it raises second's handler with the node as the agent.
            set[0][1].Execute();

            // The sequence interval is the sum of its step intervals: 2 + 3 = 5.
            Assert.Equal(new TickInterval(5L), sequence.GetInterval());
            Assert.Same(node, raisedWith);
        }

        [Fact]
        public void ActorsTakeWorldTransformsAtTheFrameAndShowAgainstTheCullingShape()
        {
            using (var run = new RunningScene())
            {
                Matrix place = Matrix.CreateTranslation(10f, 0f, 0f);
                // Only the parent gets a bounds shape, which the culling below tests against; the
                // child is attached under it before the parent joins the scene.
                var parent = new Actor(place, new UnboundedBounds(null, ref place, false));
                var child = new Actor(Matrix.CreateTranslation(0f, 0f, 5f));
                run.Scene.AttachActor(parent, child);
                run.Scene.AddActor(parent);
                int notified = 0;
                Action<Actor> onFrame = actor => notified++;
                parent.AddSubscriber(onFrame);
                run.Frame();
                // World transforms are computed at the frame: the child's local 5 on Z combines
                // with the parent's 10 on X.
                Assert.Equal(new Vector3(10f, 0f, 5f), child.WorldTransform.Translation);
                Assert.Equal(1, notified);

                Matrix moved = Matrix.CreateTranslation(-20f, 0f, 0f);
                // SetLocalTransform replaces the parent's placement, so the child follows to -20
                // instead of moving a further 20.
                parent.SetLocalTransform(ref moved);
                run.Frame();
                Assert.Equal(new Vector3(-20f, 0f, 5f), child.WorldTransform.Translation);

                // the view's graph is the culling shape: the actor's mesh is in its draw list while the camera sees it
                var visibility = new List<bool>();
                parent.AddStateChanged((actor, shape, visible) => visibility.Add(visible));
                var camera = new OrbitCamera(new PageIndex(), new FloatRange(1f, 5000f)) { Height = 50f };
                var view = new SceneViewHost(camera, new Size());
                var drawn = new List<int>();
                // The focus goes onto the actor at -20, then far away to 10000, then back; each
                // pass culls the view's graph with the camera's frustum, so visibility goes true,
                // false, true and the draw count 1, 0, 1.
                foreach (float x in new[] { -20f, 10000f, -20f })
                {
                    camera.FocusPoint = new Vector3(x, 0f, 0f);
                    view.Services.Invalidate();
                    BoundingFrustum frustum;
                    camera.View.GetFrustum(out frustum);
                    run.Scene.QueueCull(view.SceneGraph, ref frustum);
                    drawn.Add(view.Services.Count);
                }
                Assert.Equal(new[] { true, false, true }, visibility);
                Assert.Equal(new[] { 1, 0, 1 }, drawn);
                parent.RemoveSubscriber(onFrame);
            }
        }

        [Fact]
        public void ActorAddedDestroyedAndAddedAgainIsIndexedAndUpdated()
        {
            using (var run = new RunningScene())
            {
                // The count is checked relative to its value at the start, not against zero.
                int count = run.Scene.ActorCount;
                var actor = new Actor(Matrix.CreateTranslation(3f, 0f, 0f));
                run.Scene.AddActor(actor);
                Assert.Equal(count + 1, run.Scene.ActorCount);
                run.Scene.DestroyActor(actor);
                Assert.Equal(count, run.Scene.ActorCount);
                // The same instance is added again after its destroy; one frame must still give it
                // its world transform.
                run.Scene.AddActor(actor);
                run.Frame();
                Assert.Equal(new Vector3(3f, 0f, 0f), actor.WorldTransform.Translation);

                // a reset takes every actor out of the scene, as a destroy does
                var removed = new List<Actor>();
                run.Scene.ActorRemoved += removed.Add;
                // Reset is expected to raise ActorRemoved once, for the one actor still in the
                // scene.
                run.Scene.Reset();
                Assert.Equal(new[] { actor }, removed);
            }
        }

        [Fact]
        public void BoundedActorTreeYieldsEveryActorOnce()
        {
            using (var run = new RunningScene())
            {
                var actors = new[] { new Actor(Matrix.CreateTranslation(50f, 0f, 50f)),
                    new Actor(Matrix.CreateTranslation(25f, 0f, 25f)), new Actor(Matrix.CreateTranslation(-50f, 0f, -50f)) };
                foreach (Actor actor in actors) run.Scene.AddActor(actor);
                // A frame first, so the actors have world transforms before they go into the tree.
                run.Frame();
                // The tree covers a square of extents 100 around the origin, which holds all three
                // actor positions on X and Z.
                var tree = new BoundedActor(2, 1f, AABox2.FromCenterAndUniformExtents(Vector2.Zero, 100f));
                foreach (Actor actor in actors) tree.Add(actor);

                // Gathers the root's own values plus those of every node the root enumerates; the
                // count and Contains checks then show that each actor appears once and none is
                // lost.
                var found = new List<Actor>(tree.Root.Values);
                foreach (MultiLevelIndex<AABox2, AABox2, Id<Actor>, Actor>.Node node in tree.Root)
                    found.AddRange(node.Values);

                Assert.Equal(actors.Length, found.Count);
                foreach (Actor actor in actors) Assert.Contains(actor, found);
            }
        }

        [Fact]
        public void SphereIndexRootYieldsEveryNodeBelowItOnce()
        {
            AABox2 bounds = AABox2.FromCenterAndUniformExtents(Vector2.Zero, 100f);
            // Initialize and Insert act on static state shared by every use of SphereIndex of
            // string.
            SphereIndex<string>.Initialize(20, 10, ref bounds, 2, 1f);
            foreach (Vector3 center in new[] { new Vector3(50f, 0f, 50f), new Vector3(25f, 0f, 25f), new Vector3(-50f, 0f, -50f) })
            {
                var sphere = new BoundingSphere(center, 1f);
                SphereIndex<string>.Insert("item", ref sphere);
            }
            // Reads the private static node pool and its items array through reflection; the
            // element at RootId enumerates the ids of the nodes below the root.
            var pool = (IndexPool2)typeof(SphereIndex<string>).GetField("nodePool", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var root = (IEnumerable<ushort>)((Array)pool.GetType().GetField("items").GetValue(pool)).GetValue(SphereIndex<string>.RootId);

            var nodes = new List<ushort>(root);
            // Every allocated node except the root must appear, each only once, and the root
            // itself must not appear.
            Assert.Equal(pool.AllocatedCount - 1, nodes.Count);
            Assert.Equal(nodes.Count, new HashSet<ushort>(nodes).Count);
            Assert.DoesNotContain(SphereIndex<string>.RootId, nodes);
        }
    }
}
