/*
 * Exercises the camera and view layer without creating a game. It covers the orbit camera's
 * stepwise movement and the perspective camera's matrices, projection and pick rays. It also
 * covers the scene view host's per-frame draw list, the render settings, and how a clipmap tile
 * tracks its children's visuals. RecordingLeaf writes its name into the RecordingVisitor that
 * visits it, so the list of names shows the draw order; Size and Source supply fixed dimensions.
 * Most view tests advance the camera with PageIndex.Update, call Load on the host, and then check
 * what was visited, processed or kept in the scene graph.
 */
using System;
using System.Collections.Generic;
using App.Beams;
using Geometry;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace PoliticalCetrec.Tests
{
    /// <summary>
    /// Not in the Graphics collection: no test here creates a game.
    /// </summary>
    public class ViewTests
    {
        sealed class Size : IEffect
        {
            public float Width { get; set; }
            public float Height { get; set; }
        }

        sealed class RecordingLeaf : Leaf
        {
            public readonly string Name;
            public RecordingLeaf(string name) { Name = name; }
            /// <summary>
            /// Records only its name; the cast expects a RecordingVisitor, the only visitor kind
            /// these tests pass.
            /// </summary>
            public override void Visit(IVisitor visitor) { ((RecordingVisitor)visitor).Seen.Add(Name); }
        }

        sealed class RecordingVisitor : IVisitor
        {
            public readonly List<string> Seen = new List<string>();
            /// <summary>
            /// Counts Finish calls, one per Load in the draw test.
            /// </summary>
            public int Finished;
            public void Finish() { Finished++; }
        }

        static OrbitCamera NewCamera(PageIndex pages)
        {
            return new OrbitCamera(pages, new FloatRange(1f, 5000f));
        }

        // --- 1. Orbit camera ---

        [Fact]
        public void OrbitCameraMovesTowardItsTargetsEachTrackerUpdateAndRaisesChanged()
        {
            var pages = new PageIndex();
            OrbitCamera camera = NewCamera(pages);
            camera.View.Viewport = new BoundsRect { Width = 800, Height = 600 };
            var surface = new SpatialIndex(camera.View);
            int changed = 0;
            camera.Changed += c => changed++;
            // After a direct Height change, one update and a size change raise Changed once; a
            // second size change with nothing moved must not raise it again.
            camera.Height = 100f;
            pages.Update();
            camera.OnSizeChanged(surface);
            Assert.Equal(1, changed);
            camera.OnSizeChanged(surface);
            Assert.Equal(1, changed); // nothing moved: no Changed

            camera.RollSpeed = 0.5f;
            camera.PanScale = 0.5f;
            // Each value moves part of the way per update: height goes from 100 to 200 on the way
            // to 300, half the gap, and the focus goes from 0 to 20 on the way to 40 on Z.
            camera.TargetHeight = 300f;
            camera.TargetZoom = 200f;
            camera.TargetYaw = camera.Yaw + 1f;
            camera.TargetPosition = new Vector3(0f, 0f, 40f); // along Z only, on the ground plane
            Vector3 before = camera.CameraPosition;
            pages.Update();
            Assert.Equal(200f, camera.Height, 3);
            Assert.Equal(110f, camera.Zoom, 3);
            Assert.Equal(new Vector3(0f, 0f, 20f), camera.FocusPoint);
            Vector3 first = camera.CameraPosition;
            camera.OnSizeChanged(surface);
            Assert.Equal(2, changed);
            // Two hundred more updates let every value settle on its target.
            for (int i = 0; i < 200; i++) { pages.Update(); }
            Assert.Equal(300f, camera.Height, 3);
            Assert.Equal(200f, camera.Zoom, 2);
            Assert.Equal(40f, camera.FocusPoint.Z, 3);
            Vector3 last = camera.CameraPosition;
            // the yaw turned by steps: the first update went only part of the way
            Vector3 flatFirst = new Vector3(first.X, 0, first.Z - 20f), flatLast = new Vector3(last.X, 0, last.Z - 40f), flatBefore = new Vector3(before.X, 0, before.Z);
            float turnedFirst = AngleBetween(flatBefore, flatFirst), turnedAll = AngleBetween(flatBefore, flatLast);
            Assert.InRange(turnedAll, 0.99f, 1.01f);
            // The whole turn must match the requested 1 radian, while the first update covered
            // only part of it.
            Assert.InRange(turnedFirst, 0.01f, 0.5f);
            camera.TargetPitch = -0.8f; // a new pitch keeps the yaw turned to
            pages.Update();
            Assert.InRange(AngleBetween(flatBefore, new Vector3(camera.CameraPosition.X, 0, camera.CameraPosition.Z - 40f)), 0.99f, 1.01f);
            camera.RotationSmoothing = 1f; // no smoothing: the yaw turns all the way in one update
            camera.TargetYaw = camera.Yaw + 2f;
            pages.Update();
            Assert.InRange(AngleBetween(flatBefore, new Vector3(camera.CameraPosition.X, 0, camera.CameraPosition.Z - 40f)), 1.99f, 2.01f);
        }

        static float AngleBetween(Vector3 a, Vector3 b)
        {
            a.Normalize(); b.Normalize();
            // The dot product of the unit vectors is clamped to [-1, 1], so rounding slightly past
            // 1 cannot make Acos return NaN; a and b are copies, so normalizing them leaves the
            // caller's vectors unchanged.
            return (float)Math.Acos(MathHelper.Clamp(Vector3.Dot(a, b), -1f, 1f));
        }

        // --- 2. Camera maths ---

        static PerspectiveCamera LookingDownZ()
        {
            // Camera on the Z axis 10 out, looking at the origin, with planes at 1 and 100 and an
            // 800 by 600 viewport whose ratio is also the aspect.
            var c = new PerspectiveCamera();
            c.Viewport = new BoundsRect { X = 0, Y = 0, Width = 800, Height = 600 };
            c.Position = new Vector3(0, 0, 10);
            c.Target = Vector3.Zero;
            c.NearPlane = 1f;
            c.FarPlane = 100f;
            c.AspectRatio = 800f / 600f;
            c.UpdateMatrices(null);
            return c;
        }

        [Fact]
        public void PerspectiveCameraViewProjectionAndVisibility()
        {
            PerspectiveCamera c = LookingDownZ();
            // The matrices must equal what the XNA builders give for the same values, with Up as
            // the up vector.
            Assert.Equal(Matrix.CreateLookAt(c.Position, c.Target, Vector3.Up), c.GetView());
            Assert.Equal(Matrix.CreatePerspectiveFieldOfView(c.FieldOfView, c.AspectRatio, 1f, 100f), c.GetProjection());
            Assert.Equal(c.GetView() * c.GetProjection(), c.GetViewProjection());
            var inFront = new BoundingSphere(Vector3.Zero, 1f);
            // The sphere at Z 50 lies behind the camera at Z 10, which looks toward negative Z.
            var behind = new BoundingSphere(new Vector3(0, 0, 50), 1f);
            Assert.True(c.IsSphereVisible(ref inFront));
            Assert.False(c.IsSphereVisible(ref behind));
            BoundingFrustum frustum;
            AABox2 rect;
            // Every frustum corner must fall inside the returned rectangle on X and Z, within 1e-3
            // for rounding, so the rectangle bounds the frustum on the ground plane.
            c.GetFrustumBounds(out frustum, out rect);
            Vector3[] corners = frustum.GetCorners();
            foreach (Vector3 p in corners)
            {
                Assert.InRange(p.X, rect.Left - 1e-3f, rect.Right + 1e-3f);
                Assert.InRange(p.Z, rect.Top - 1e-3f, rect.Bottom + 1e-3f);
            }
        }

        [Fact]
        public void PerspectiveCameraProjectsToTheScreenAndPicksBack()
        {
            PerspectiveCamera c = LookingDownZ();
            var vp = new Viewport(0, 0, 800, 600);
            var world = new Vector3(2f, 1f, -3f);
            // XNA's Viewport.Project gives the reference screen point, which the camera's own
            // projection must match to two decimals.
            Vector3 expected = vp.Project(world, c.GetProjection(), c.GetView(), Matrix.Identity);
            Vector2 screen = c.ProjectToScreen(world);
            Assert.Equal(expected.X, screen.X, 2);
            Assert.Equal(expected.Y, screen.Y, 2);

            var point = new PositionScale(world, 1f);
            c.ProjectToScreen(ref point);
            Assert.Equal(expected.X, point.Position.X, 2);
            // An infinite scale is expected to come out of projection still positive infinity.
            var far = new PositionScale(world, float.PositiveInfinity);
            c.ProjectToScreen(ref far);
            Assert.True(float.IsPositiveInfinity(far.Scale));

            // a ray picked at a point's screen position goes through the point
            Ray ray;
            c.GetPickRayFromScreen(ref screen, out ray);
            Vector3 toPoint = Vector3.Normalize(world - c.Position);
            Assert.True(Vector3.Dot(ray.Direction, toPoint) > 0.9999f);

            // the parallel pick ray: from the screen offset, along the view direction
            var offset = new Vector2(2f, 0f);
            c.GetPickRay(ref offset, out ray);
            // An offset of 2 on X moves the ray start from the camera at (0, 0, 10) to (2, 0, 10),
            // and the direction is the view direction, negative Z.
            Assert.True(Vector3.Distance(new Vector3(2, 0, 10), ray.Position) < 1e-4f);
            Assert.True(Vector3.Distance(new Vector3(0, 0, -1), ray.Direction) < 1e-4f);
        }

        // --- 3. Per-frame scene drawing ---

        [Fact]
        public void SceneViewDrawsTheNodesInViewByPriorityAndFollowsTheCamera()
        {
            var pages = new PageIndex();
            OrbitCamera camera = NewCamera(pages);
            camera.Height = 50f;
            var worker = new Scheduler();
            var host = new SceneViewHost(camera, new Size { Width = 800, Height = 600 });
            host.SetRenderWorker(worker);
            // The last constructor value is 2 for second and 1 for first, and the nodes are added
            // in reverse, so the visit order asserted below follows those values and not the order
            // of insertion.
            var second = new OwnerNode(new RecordingLeaf("second"), new BoundingSphere(Vector3.Zero, 1f), 2f);
            var first = new OwnerNode(new RecordingLeaf("first"), new BoundingSphere(Vector3.Zero, 1f), 1f);
            first.Transform = Matrix.CreateTranslation(1f, 0f, 0f);
            worker.Add(second);
            worker.Add(first);
            var processed = new List<RenderItem>();
            host.AddItemProcessed(processed.Add);
            host.Start();
            var visitor = new RecordingVisitor();
            // Three update and load passes: Finish runs once per Load, and the last two names seen
            // are the draw order of the final pass.
            for (int i = 0; i < 3; i++) { pages.Update(); host.Load(visitor); }
            Assert.Equal(3, visitor.Finished);
            Assert.Equal(new[] { "first", "second" }, visitor.Seen.GetRange(visitor.Seen.Count - 2, 2));
            // Two items went through the processed callback over the three passes, and the leaf
            // carries its node's transform as its world matrix.
            Assert.Equal(2, processed.Count);
            Assert.Equal(first.Transform, first.Leaf.World);
            Assert.True(host.SceneGraph.Contains(first));

            // a node that moves: its leaf is drawn where it went
            first.Transform = Matrix.CreateTranslation(0f, 0f, 1f);
            host.Load(visitor);
            // The check follows a second Load after the move.
            host.Load(visitor);
            Assert.Equal(first.Transform, first.Leaf.World);

            // the camera turns away from a node: it leaves the draw list
            second.Transform = Matrix.CreateTranslation(0f, 0f, 4000f);
            camera.FocusPoint = new Vector3(0f, 0f, -2000f);
            for (int i = 0; i < 3; i++) { pages.Update(); host.Load(visitor); }
            Assert.False(host.SceneGraph.Contains(second));
            visitor.Seen.Clear();
            host.Load(visitor);
            Assert.DoesNotContain("second", visitor.Seen);

            host.Shutdown();
            // After Shutdown, a camera move and a Load must leave the worker's stamp unchanged.
            Tick stamp = worker.GetStamp();
            camera.TargetYaw += 1f;
            pages.Update();
            host.Load(visitor);
            Assert.Equal(stamp, worker.GetStamp());
            Assert.False(host.IsRunning());
        }

        [Fact]
        public void SceneProxyAsksForARedrawOnlyWhenTheCameraMoved()
        {
            var pages = new PageIndex();
            OrbitCamera camera = NewCamera(pages);
            var host = new SceneViewHost(camera, new Size { Width = 640, Height = 480 });
            host.SetRenderWorker(new Scheduler());
            host.Start();
            var visitor = new RecordingVisitor();
            pages.Update();
            host.Load(visitor);
            // IsVisible is expected to be true after the first Load, false after a Load with the
            // camera unchanged, and true again once the focus has moved.
            Assert.True(host.SceneGraph.IsVisible);
            host.Load(visitor);
            Assert.False(host.SceneGraph.IsVisible);
            camera.FocusPoint = new Vector3(10f, 0f, 0f);
            pages.Update();
            host.Load(visitor);
            Assert.True(host.SceneGraph.IsVisible);
        }

        [Fact]
        public void SceneViewHostDisposedThroughIDisposableShutsDown()
        {
            var host = new SceneViewHost(NewCamera(new PageIndex()), new Size { Width = 640, Height = 480 });
            host.SetRenderWorker(new Scheduler());
            host.Start();
            ((IDisposable)host).Dispose();
            Assert.False(host.IsRunning());
        }

        // --- 4. Render settings ---

        [Fact]
        public void RenderSettingsTurnTheViewAndItsWorkerOnAndOffAndInterpolateFramePoints()
        {
            var worker = new Scheduler();
            var host = new SceneViewHost(NewCamera(new PageIndex()), new Size { Width = 640, Height = 480 });
            host.SetRenderWorker(worker);
            RenderSettings settings = host.Renderer;
            // Enabling loads the settings, deactivating also turns the worker off, and disabling
            // unloads them; a negative render interval throws ArgumentException.
            settings.SetEnabled(true);
            Assert.True(settings.IsLoaded());
            settings.SetActive(false);
            Assert.False(worker.GetActive());
            settings.SetEnabled(false);
            Assert.False(settings.IsLoaded());
            Assert.Throws<ArgumentException>(() => settings.SetRenderInterval(-1));

            // From tick 5 to tick 8 three frames pass, giving three segments of weight 1/3 each;
            // repeating tick 8 gives zero segments, and the weight must still be finite.
            settings.UpdatePoints(new Tick(5), Tick.Zero);
            Assert.Equal(1u, settings.GetSegmentCount());
            settings.UpdatePoints(new Tick(8), Tick.Zero);
            Assert.Equal(3u, settings.GetSegmentCount());
            Assert.Equal(1f / 3f, settings.GetSegmentWeight(), 5);
            settings.UpdatePoints(new Tick(8), Tick.Zero); // no frame passed
            Assert.Equal(0u, settings.GetSegmentCount());
            Assert.False(float.IsInfinity(settings.GetSegmentWeight()));
        }

        // --- 5. Scene nodes ---

        sealed class Source : IEffectSource
        {
            /// <summary>
            /// Collects the visuals of the tile's children; the tests read it to see which children
            /// are tracked.
            /// </summary>
            public readonly UiDispatchedSet Set = new UiDispatchedSet { Width = 100f, Height = 100f };
            public int Configured;
            public UiDispatchedSet Transform { get { return Set; } }
            /// <summary>
            /// Returns a new 10 by 10 size on each access.
            /// </summary>
            public IEffect Effect { get { return new Size { Width = 10f, Height = 10f }; } }
            /// <summary>
            /// Counts how often the source is configured; the grid test reads it.
            /// </summary>
            public void Configure(ClipmapTile tile) { Configured++; }
        }

        sealed class Visual : IVisualItem
        {
            public InputState State = new InputState();
            VisualChangedHandler handlers;
            public void AddVisualChangedHandler(VisualChangedHandler h) { handlers += h; }
            public void RemoveVisualChangedHandler(VisualChangedHandler h) { handlers -= h; }
            public InputState CurrentVisual { get { return State; } }
            public void AddChangeListener(App.Beams.SceneNode node) { }
            public void RemoveChangeListener(App.Beams.SceneNode node) { }
            /// <summary>
            /// Swaps in a fresh state and raises the handlers with the new and old states; it is
            /// only called after the visual joins a tile, because invoking the delegate with no
            /// handler added would throw.
            /// </summary>
            public void Change()
            {
                InputState old = State;
                State = new InputState();
                handlers(this, State, old, false);
            }
        }

        [Fact]
        public void SceneNodeTracksItsChildrensVisualsInItsParentsSet()
        {
            var source = new Source();
            var tile = new ClipmapTile();
            tile.Owner = new OwnerNode(new RecordingLeaf("tile"), new BoundingSphere(Vector3.Zero, 1f), 0f);
            tile.SetParent(source);
            var child = new Visual();
            tile.AddChild(child);
            // Adding the child puts its current state into the parent's set; a Change must replace
            // the old state there with the new one.
            Assert.Contains(child.State, source.Set);
            InputState old = child.State;
            child.Change();
            Assert.DoesNotContain(old, source.Set);
            Assert.Contains(child.State, source.Set);
            tile.RemoveChild(child);
            Assert.Empty(source.Set);
            // a node losing its parent lets go of its children, also those whose visual changed
            var other = new Visual();
            tile.AddChild(other);
            other.Change();
            tile.SetParent(null);
            Assert.Empty(source.Set);
            // a child added without a visual: losing the parent lets go of it too
            tile.SetParent(source);
            // A visual whose state is null.
            tile.AddChild(new Visual { State = null });
            tile.SetParent(null);
            Assert.Empty(source.Set);
        }

        [Fact]
        public void ClipmapTileSnapsToItsGridAndRaisesStateChangedWhenItMovesACell()
        {
            var source = new Source();
            var owner = new OwnerNode(new RecordingLeaf("tile"), new BoundingSphere(Vector3.Zero, 2f), 0f);
            owner.Transform = Matrix.CreateTranslation(3f, 4f, 0f);
            var tile = new ClipmapTile();
            tile.Owner = owner;
            var moves = new List<Vector2>();
            // Logs the translation part of each raised state.
            tile.StateChanged += (ref AffineTransform s) => moves.Add(new Vector2(s.M31, s.M32));
            tile.SetParent(source);
            tile.AddChild(new Visual());
            // At (3, 4) the state's translation is 0 and its scale term 2, and this first refresh
            // raises no StateChanged.
            tile.Refresh();
            Assert.Empty(moves);
            Assert.Equal(0f, tile.State.M31);
            Assert.Equal(2f, tile.State.M11);

            // 12 and 4 snap to 10 and 0, which raises one event; 14 and 3 snap to the same cell,
            // so no second event follows.
            owner.Transform = Matrix.CreateTranslation(12f, 4f, 0f);
            tile.Refresh();
            Assert.Equal(new[] { new Vector2(10f, 0f) }, moves);
            owner.Transform = Matrix.CreateTranslation(14f, 3f, 0f);
            tile.Refresh();
            Assert.Single(moves);

            // the owner's change reaches the parent through the tile
            OwnerNode.EndFrame();
            Assert.True(source.Configured > 0);
            // with a second child it still reaches it once
            tile.AddChild(new Visual());
            source.Configured = 0;
            owner.Transform = Matrix.CreateTranslation(20f, 4f, 0f);
            // With two children the source is still configured exactly once for the change.
            OwnerNode.EndFrame();
            Assert.Equal(1, source.Configured);
        }
    }
}
