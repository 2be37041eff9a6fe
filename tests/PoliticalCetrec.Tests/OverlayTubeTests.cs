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

                Color outer = pixels[1 * w + w / 2];
                Color inner = pixels[(h / 20 + 1) * w + w / 2];
                Color middle = pixels[(h / 2) * w + w / 2];
                Assert.InRange(outer.R, 120, 135);
                Assert.Equal(0, outer.G);
                Assert.InRange(inner.R, 120, 135);
                Assert.InRange(inner.G, 120, 135);
                Assert.Equal(Color.Black, middle);
            }
        }
    }
}
