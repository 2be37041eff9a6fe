using App.Beams;
using Xunit;

namespace PoliticalCetrec.Tests
{
    /// <summary>Tests that make a window share one collection: one Game at a time.</summary>
    [CollectionDefinition("Graphics", DisableParallelization = true)]
    public class GraphicsCollection { }

    /// <summary>
    /// Joins the Graphics collection, so no other test's Game or window is alive while this one
    /// runs a frame.
    /// </summary>
    [Collection("Graphics")]
    public class StartTests
    {
        [Fact]
        public void GameRunsAFrameUnderXvfb()
        {
            using (var game = new PoliticalCetrecGame())
            {
                game.RunOneFrame();
                Assert.NotNull(game.GraphicsDevice);
            }
        }
    }
}
