/*
 * Bundles a content manager and its graphics device into one readonly pair passed to loading code
 * such as UnitFactory.LoadItemDefinitions.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Game
{
    public sealed class ContentContext
    {
        public readonly ContentManager Content;
        public readonly GraphicsDevice Graphics;
        public ContentContext(ContentManager content, GraphicsDevice graphics)
        {
            this.Content = content;
            this.Graphics = graphics;
        }
    }
}
