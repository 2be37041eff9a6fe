/*
 * Loads a skinned placeholder model through the MonoGame content pipeline and checks its skeleton,
 * bounds, drawing and clip playback. Each test opens a ModelWindow and runs one frame so the
 * graphics device exists. It then loads "PlaceholderModel" as a ContentResource and initializes
 * its skeleton on that device. Draw renders into a 64-pixel square offscreen target from a fixed
 * camera. Pixel projects a world point through the same view-projection to read back its colour,
 * so assertions are written in world units. Clip playback moves one frame for each
 * Actor.NotifyAllSubscribers call. The tests share the xUnit "Graphics" collection, so they do not
 * run in parallel with each other.
 */
using System;
using System.Collections.Generic;
using Daldevio.Engine.Resources;
using Geometry;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace PoliticalCetrec.Tests
{
    /// <summary>A window whose ContentManager reads the built Content/ folder.</summary>
    sealed class ModelWindow : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// A GraphicsDeviceManager registers itself with the game when it is built, so creating it
        /// without keeping it still gives the game a device.
        /// </summary>
        public ModelWindow()
        {
            new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
        }
    }

    [Collection("Graphics")]
    public class ModelContentTests
    {
        /// <summary>
        /// Side of the square render target in pixels, which matches the aspect ratio of 1 in the
        /// projection below.
        /// </summary>
        const int Size = 64;

        /// <summary>
        /// Camera at (0, 1, 8) looking at (0, 1, 0) with a 45 degree field and near and far planes
        /// of 0.1 and 100; Host and Pixel both use it, so drawn and probed points agree.
        /// </summary>
        static readonly Matrix ViewProjection = Matrix.CreateLookAt(new Vector3(0, 1, 8), new Vector3(0, 1, 0), Vector3.Up)
            * Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 1f, 0.1f, 100f);

        static ContentResource Load(Microsoft.Xna.Framework.Game game)
        {
            // RunOneFrame must come first, because the skeleton needs the device that game
            // start-up creates.
            game.RunOneFrame();
            ContentResource resource = game.Content.Load<ContentResource>("PlaceholderModel");
            resource.Skeleton.Initialize(game.GraphicsDevice);
            return resource;
        }

        static GraphicsHost Host(Microsoft.Xna.Framework.Game game)
        {
            var host = new GraphicsHost { Device = game.GraphicsDevice };
            host.State.View = ViewProjection;
            return host;
        }

        /// <summary>Renders the actors' meshes into a black picture and returns its pixels.</summary>
        static Color[] Draw(GraphicsHost host, IEnumerable<Actor> actors)
        {
            // The target carries a 24-bit depth buffer, so overlapping meshes are depth-tested.
            using (var target = new RenderTarget2D(host.Device, Size, Size, false, SurfaceFormat.Color, DepthFormat.Depth24))
            {
                host.Device.SetRenderTarget(target);
                // Clearing to black means any pixel that is not black was covered by a mesh.
                host.Device.Clear(Color.Black);
                foreach (Actor actor in actors)
                    actor.GetMesh().Render(host);
                // RaiseChanged comes after every mesh's Render call and before the target is
                // unbound.
                host.RaiseChanged();
                // The target is unbound before GetData, because XNA does not read a render target
                // while it is set.
                host.Device.SetRenderTarget(null);
                var pixels = new Color[Size * Size];
                target.GetData(pixels);
                return pixels;
            }
        }

        /// <summary>
        /// Projects (x, y, 0) with an identity world to a pixel. For example the look-at point (0,
        /// 1) lands near the centre, (32, 32). Projected Y grows downward, which matches the
        /// row-major order GetData fills.
        /// </summary>
        static Color Pixel(Color[] pixels, float x, float y)
        {
            Vector3 p = new Viewport(0, 0, Size, Size).Project(new Vector3(x, y, 0), ViewProjection, Matrix.Identity, Matrix.Identity);
            return pixels[(int)p.Y * Size + (int)p.X];
        }

        static void AssertNear(Vector3 expected, Vector3 actual)
        {
            // Allows a distance of 1e-4 to absorb float error in matrix products.
            Assert.True(Vector3.Distance(expected, actual) < 1e-4f, "expected " + expected + ", was " + actual);
        }

        [Fact]
        public void LoadsTheModelAssetAndFindsItsLocators()
        {
            using (var game = new ModelWindow())
            {
                ContentResource resource = Load(game);
                Assert.Equal(3, resource.Skeleton.BoneCount);
                // Spin lasts 8, and the playback test ends it on its eighth frame.
                Assert.Equal(8, resource.Actions["Spin"].Duration);

                Locator top;
                resource.Skeleton.TryLocate("Top", out top);
                // The skeleton-wide lookup gives the Top locator Id 2.
                Assert.Equal(2, top.Id);
                resource.Skeleton.Models[0].TryLocate("Top", out top);
                // Looked up on the first model, the same locator sits 0.5 up.
                Assert.Equal(0.5f, top.Transform.Translation.Y);
                // An unknown name throws instead of returning false.
                Assert.Throws<ArgumentException>(() => resource.Skeleton.TryLocate("Missing", out Locator missing));

                // a root bone posed 1 up carries the body and head with it
                Matrix[] poses = (Matrix[])resource.Skeleton.Skeleton.BindPoses.Clone();
                poses[0] = Matrix.CreateTranslation(0f, 1f, 0f);
                var bones = new Matrix[3];
                Matrix root = Matrix.CreateTranslation(2f, 0f, 0f);
                // The head ends at (2, 2.5, 0). The x of 2 comes from root, y gets 1 from the
                // replaced root pose, and the remaining 1.5 comes from the body and head bones.
                resource.Skeleton.ComputeBoneMatrices(poses, bones, ref root);
                AssertNear(new Vector3(2f, 2.5f, 0f), bones[2].Translation);
            }
        }

        [Fact]
        public void DrawsOneInstancePerPlacedActor()
        {
            using (var game = new ModelWindow())
            {
                ContentResource resource = Load(game);
                GraphicsHost host = Host(game);
                var actors = new List<Actor>();
                foreach (float x in new[] { -2f, 2f })
                {
                    // Two actors at x = -2 and x = 2, each given bounds built from its own
                    // placement.
                    Matrix place = Matrix.CreateTranslation(x, 0f, 0f);
                    actors.Add(new Actor(place, resource.Skeleton.CreateBounds(ref place)));
                }

                Color[] pixels = Draw(host, actors);
                Assert.NotEqual(Color.Black, Pixel(pixels, -2f, 0.5f));
                Assert.NotEqual(Color.Black, Pixel(pixels, -2f, 1.5f));
                Assert.NotEqual(Color.Black, Pixel(pixels, 2f, 0.5f));
                // The gap at x = 0 stays black, so no third copy is drawn at the origin.
                Assert.Equal(Color.Black, Pixel(pixels, 0f, 0.5f));

                // frames where nothing is queued any more
                Draw(host, new Actor[0]);
                // After two empty frames, the place where an actor stood is black again.
                Assert.Equal(Color.Black, Pixel(Draw(host, new Actor[0]), -2f, 0.5f));
            }
        }

        [Fact]
        public void BoundsOfAScaledModelHoldItsBoxes()
        {
            using (var game = new ModelWindow())
            {
                ContentResource resource = Load(game);
                // Uniform scale 2 is passed into the bounds the same way a placement is.
                Matrix place = Matrix.CreateScale(2f);
                BoundedNode node = resource.Skeleton.CreateBounds(ref place);

                // the head's box, twice its size, reaches from y = 2 to 4 and out to x = z = 1
                Assert.Equal(ContainmentType.Contains, node.Bounds.Contains(new Vector3(1f, 4f, 1f)));
                // The node reports its bounding sphere's radius as its scale.
                Assert.Equal(node.Bounds.Radius, node.GetScale());
            }
        }

        [Fact]
        public void PlaysTheClipOnAnActorUntilItsEnd()
        {
            using (var game = new ModelWindow())
            {
                ContentResource resource = Load(game);
                Matrix place = Matrix.Identity;
                var actor = new Actor(place, resource.Skeleton.CreateBounds(ref place));
                // The actor's mesh is an ObservableBounds, and the posed SkeletonInstance is read
                // from it.
                SkeletonInstance skeleton = ((ObservableBounds)actor.GetMesh()).Skeleton;
                var player = new ClipPlayer(resource.Actions["Spin"], BoundsKind.Sphere);
                Locator top;
                resource.Skeleton.TryLocate("Top", out top);

                player.Start(actor);
                // Progress is 0 after Start, before any frame has run.
                Assert.Equal(0f, player.Progress());

                // frame 1: the head turned by 45 degrees about Y and scaled by 0.75, on top of the body (its locator 0.5 up)
                Actor.NotifyAllSubscribers();
                Matrix head;
                skeleton.GetLocatorTransform(ref top, out head);
                // Turning by 45 degrees about Y maps Right to (cos, 0, -sin), scaled by 0.75.
                // Because sin and cos are equal at 45 degrees, both parts are c, about 0.530.
                float c = 0.75f * (float)Math.Cos(MathHelper.PiOver4);
                AssertNear(new Vector3(c, 0f, -c), head.Right);
                // This y matches the head bone at 1.5 plus the 0.5 locator scaled by 0.75: 1.5 +
                // 0.375 = 1.875.
                AssertNear(new Vector3(0f, 1.875f, 0f), head.Translation);

                // frame 6: the bool channel hides the head
                for (int frame = 2; frame <= 6; frame++)
                    Actor.NotifyAllSubscribers();
                // Six of eight frames gives progress 6 / 8 = 0.75.
                Assert.Equal(0.75f, player.Progress());
                Color[] pixels = Draw(Host(game), new[] { actor });
                // The body at y = 0.5 is still drawn while the hidden head at y = 1.6 leaves
                // black.
                Assert.NotEqual(Color.Black, Pixel(pixels, 0f, 0.5f));
                Assert.Equal(Color.Black, Pixel(pixels, 0f, 1.6f));

                // frame 8 ends the clip; the next update stops it
                Actor.NotifyAllSubscribers();
                Actor.NotifyAllSubscribers();
                // Frames 7 and 8 bring progress to 8 / 8 = 1, yet the player still reports
                // playing.
                Assert.Equal(1f, player.Progress());
                Assert.True(player.IsPlaying());
                Actor.NotifyAllSubscribers();
                // Only the ninth frame stops it.
                Assert.False(player.IsPlaying());
                float stopped = player.Progress();
                Actor.NotifyAllSubscribers();
                // Once stopped, further frames leave progress where it was.
                Assert.Equal(stopped, player.Progress());
            }
        }
    }

    public class UniqueIdAndRingBufferTests
    {
        [Fact]
        public void UniqueIdsTellTheEmptyIdFromMadeOnes()
        {
            // The parameterless constructor makes a non-empty Id, unlike Empty().
            var made = new UniqueId<string>();
            UniqueId<string> empty = UniqueId<string>.Empty();

            Assert.False(made.IsEmpty());
            Assert.True(empty.IsEmpty());
            // On a made Id this returns without throwing.
            made.ThrowIfEmpty();
            Assert.Throws<InvalidOperationException>(() => empty.ThrowIfEmpty());
            // Going to a Guid and back gives an equal Id, and parsing its string form compares as
            // 0.
            Assert.True(made.Equals(UniqueId<string>.FromGuid(UniqueId<string>.ToGuid(made))));
            Assert.Equal(0, made.CompareTo(new UniqueId<string>(made.ToString())));
        }

        [Fact]
        public void RingBufferKeepsTheNewestItemsAndTrims()
        {
            // Capacity is 3, so pushing 1 to 4 drops 1 and keeps 2, 3 and 4.
            var ring = new RingBuffer<int>(3);
            for (int i = 1; i <= 4; i++)
                ring.Push(i);
            Assert.Equal(3, ring.Count());
            Assert.Equal(4, ring.PeekNewest(0));
            Assert.Equal(2, ring.PeekOldest(0));

            // Trimming to 2 drops the oldest item, leaving 3 and 4.
            ring.Trim(2);
            Assert.Equal(2, ring.Count());
            Assert.Equal(3, ring.PeekOldest(0));
            Assert.Equal(4, ring.PeekNewest(0));
            // Trimming to more items than are held throws a plain Exception, the exact type
            // Assert.Throws checks.
            Assert.Throws<Exception>(() => ring.Trim(3));
        }
    }
}
