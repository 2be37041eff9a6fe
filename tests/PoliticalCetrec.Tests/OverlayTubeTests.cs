/*
 * Renders two of the game's drawing components off screen and checks their pixels. Each test runs
 * one game frame to get a graphics device and draws into its own render target cleared to black.
 * It then reads the pixels back and judges the result by colour at chosen rows or by the number of
 * non-black pixels. The tube test adds and removes tubes on one TubeRenderer in sequence, so each
 * step starts from the state the step before left.
 */
using System;
using System.Linq;
using App.Beams;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace PoliticalCetrec.Tests
{
    [Collection("Graphics")]
    public class OverlayTubeTests
    {
        [Fact]
        public void BorderOverlayDrawsOuterAndInnerBordersOverTheFrame()
        {
            using (var game = new PoliticalCetrecGame())
            {
                // One frame first, so the game has built its graphics device and components; the
                // overlay is then drawn alone into a target cleared to black, so any non-black
                // pixel comes from it.
                game.RunOneFrame();
                GraphicsDevice device = game.GraphicsDevice;
                BorderOverlay overlay = game.Components.OfType<BorderOverlay>().Single();
                int w = device.Viewport.Width, h = device.Viewport.Height;
                var target = new RenderTarget2D(device, w, h);
                device.SetRenderTarget(target);
                device.Clear(Color.Black);
                overlay.Draw(new GameTime());
                device.SetRenderTarget(null);
                var pixels = new Color[w * h];
                target.GetData(pixels);

                // All three samples lie in the centre column: row 1 sits in the outer border, row
                // h/20+1 just inside the inner border (row 25 for a 480-row viewport), and row h/2
                // in the middle, which must stay black.
                Color outer = pixels[1 * w + w / 2];
                Color inner = pixels[(h / 20 + 1) * w + w / 2];
                Color middle = pixels[(h / 2) * w + w / 2];
                // The outer border is expected to be red only, and the inner one to have red and
                // green in the same range.
                Assert.InRange(outer.R, 120, 135);
                Assert.Equal(0, outer.G);
                Assert.InRange(inner.R, 120, 135);
                Assert.InRange(inner.G, 120, 135);
                Assert.Equal(Color.Black, middle);
            }
        }

        /// <summary>
        /// Counts the pixels that are not black after one draw with an identity world matrix; the
        /// target is cleared first, so each call measures that draw on its own.
        /// </summary>
        private static int LitPixels(GraphicsDevice device, TubeRenderer tubes, RenderTarget2D target)
        {
            device.SetRenderTarget(target);
            device.Clear(Color.Black);
            Matrix world = Matrix.Identity;
            tubes.Draw(ref world);
            device.SetRenderTarget(null);
            var pixels = new Color[target.Width * target.Height];
            target.GetData(pixels);
            return pixels.Count(c => c != Color.Black);
        }

        [Fact]
        public void TubeRendererDrawsAnAddedTubeAndNothingOnceRemoved()
        {
            using (var game = new PoliticalCetrecGame())
            {
                game.RunOneFrame();
                GraphicsDevice device = game.GraphicsDevice;
                // The camera sits 30 out on Z looking at the origin, with an aspect of 1 to match
                // the square 64 by 64 target; the white texture keeps tube pixels from drawing
                // black and escaping the count.
                var camera = new PerspectiveCamera();
                camera.Position = new Vector3(0, 0, 30);
                camera.Target = Vector3.Zero;
                camera.AspectRatio = 1f;
                camera.UpdateMatrices(null);
                var texture = new Texture2D(device, 1, 1);
                texture.SetData(new[] { Color.White });
                var tubes = new TubeRenderer(camera, device, texture, 4, 1f);
                var target = new RenderTarget2D(device, 64, 64, false, SurfaceFormat.Color, DepthFormat.Depth24);
                Vector3[] points = { new Vector3(-10, 0, 0), new Vector3(-5, 0, 0), new Vector3(5, 0, 0), new Vector3(10, 0, 0) };

                ushort id = tubes.AddTube(points, 1f, 1);
                // The tube keeps the caller's array: the same instance comes back, not a copy.
                Assert.Same(points, ((RingIndex)tubes.GetTube(id)).Vertices);
                int lit = LitPixels(device, tubes, target);
                // The line along X must light at least 64 pixels but no more than half the target.
                Assert.InRange(lit, 64, 64 * 64 / 2);

                tubes.RemoveTube(id);
                Assert.Equal(0, LitPixels(device, tubes, target));
                Assert.Throws<ArgumentException>(() => tubes.AddTube(points, 1f, 4));

                // removing a tube moves the last tube's rings into its slots: every band of the moved tube still draws
                ushort a = tubes.AddTube(new[] { new Vector3(0, 8, 0), new Vector3(2, 8, 0), new Vector3(4, 8, 0) }, 1f, 1);
                ushort b = tubes.AddTube(points, 1f, 1);
                tubes.RemoveTube(a);
                // b has the same points as the first tube, so after removing a moves b's rings it
                // must light exactly as many pixels as that tube did.
                Assert.Equal(lit, LitPixels(device, tubes, target));
                tubes.RemoveTube(b);

                // a tube that fills every ring slot uploads and draws; one more ring is refused
                var full = new Vector3[31999 + 1];
                // Points step 0.001 along X from -10, so the whole line stays near the X axis in
                // front of the camera.
                for (int i = 0; i < full.Length; i++)
                    full[i] = new Vector3(-10 + i * 0.001f, 0, 0);
                tubes.AddTube(full, 1f, 0);
                Assert.True(LitPixels(device, tubes, target) > 0);
                Assert.Throws<ArgumentException>(() => tubes.AddTube(points, 1f, 0));
            }
        }
    }
}
