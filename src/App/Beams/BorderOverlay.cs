/*
 * Draws a translucent two-band frame around the viewport edges, on top of the other drawable
 * components. LoadContent makes a 1x1 white texture and two sets of four rectangles sized from the
 * viewport as it is at that moment. Draw stretches that texture over each rectangle, tinted with
 * the outer or inner color. The colors can change at any time through the properties, but the
 * rectangles are computed only in LoadContent.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace App.Beams
{
    public sealed class BorderOverlay : DrawableGameComponent
    {
        private Color c_borderOuterColor;
        private Color c_borderInnerColor;

        private SpriteBatch c_spriteBatch;
        private Texture2D c_pixel;

        private Rectangle[] c_outerRectangles;
        private Rectangle[] c_innerRectangles;

        public BorderOverlay(Microsoft.Xna.Framework.Game game) : base(game)
        {
            // The highest draw order makes this component draw after the others, so the frame
            // lands over the scene.
            DrawOrder = int.MaxValue;
            // An alpha of 127 makes both bands about half opaque. Draw uses NonPremultiplied
            // blending, which treats these colors as straight alpha.
            c_borderOuterColor = new Color(255, 0, 0, 127);
            c_borderInnerColor = new Color(255, 255, 0, 127);
        }

        public Color OuterColor
        {
            get
            {
                return c_borderOuterColor;
            }
            set
            {
                c_borderOuterColor = value;
            }
        }

        public Color InnerColor
        {
            get
            {
                return c_borderInnerColor;
            }
            set
            {
                c_borderInnerColor = value;
            }
        }

        protected override void LoadContent()
        {
            c_spriteBatch = new SpriteBatch(GraphicsDevice);

            // Create Pixel
            c_pixel = new Texture2D(GraphicsDevice, 1, 1, false, SurfaceFormat.Color);
            // The white pixel lets the tint color passed to SpriteBatch.Draw become the
            // rectangle's color unchanged.
            c_pixel.SetData(new Color[] { Color.White });

            // Define the sizes of the four rectangles to be drawn along all four edges of the screen 
            int lScreenWidth = GraphicsDevice.Viewport.Width;
            int lScreenHeight = GraphicsDevice.Viewport.Height;
            // Each band is 5% of the viewport on each axis, truncated. For example, an 800x600
            // viewport gives a band width of 40 and a band height of 30.
            int lInnerBorderWidth = (int)(lScreenWidth * 0.05);
            int lInnerBorderHeight = (int)(lScreenHeight * 0.05);

            // Top Rectangle
            c_outerRectangles = new Rectangle[4];
            // For an 800x600 viewport, the outer top band is (0,0,800,30) and the outer left band
            // is (0,30,40,540), so the sides fit between top and bottom without overlap. The inner
            // top band below is (40,30,720,30) and the inner left band is (40,60,40,480), which
            // sits just inside the outer frame.
            c_outerRectangles[0] = new Rectangle(0, 0, lScreenWidth, lInnerBorderHeight);

            // Bottom Rectangle
            c_outerRectangles[1] = new Rectangle(0, lScreenHeight - lInnerBorderHeight, lScreenWidth, lInnerBorderHeight);

            // Left Rectangle
            c_outerRectangles[2] = new Rectangle(0, lInnerBorderHeight, lInnerBorderWidth, lScreenHeight - (lInnerBorderHeight * 2));

            // Right Rectangle
            c_outerRectangles[3] = new Rectangle(lScreenWidth - lInnerBorderWidth, lInnerBorderHeight, lInnerBorderWidth, lScreenHeight - (lInnerBorderHeight * 2));

            // Inner rectangles
            c_innerRectangles = new Rectangle[4];

            // Top Rectangle
            c_innerRectangles[0] = new Rectangle(lInnerBorderWidth, lInnerBorderHeight, lScreenWidth - (lInnerBorderWidth * 2), lInnerBorderHeight);

            // Bottom Rectangle
            c_innerRectangles[1] = new Rectangle(lInnerBorderWidth, lScreenHeight - (lInnerBorderHeight * 2), lScreenWidth - (lInnerBorderWidth * 2), lInnerBorderHeight);

            // Left Rectangle
            c_innerRectangles[2] = new Rectangle(lInnerBorderWidth, lInnerBorderHeight * 2, lInnerBorderWidth, lScreenHeight - (lInnerBorderHeight * 4));

            // Right Rectangle
            c_innerRectangles[3] = new Rectangle(lScreenWidth - (lInnerBorderWidth * 2), lInnerBorderHeight * 2, lInnerBorderWidth, lScreenHeight - (lInnerBorderHeight * 4));
        }

        public override void Draw(GameTime gameTime)
        {
            // The two sets of rectangles never overlap, so the draw order within the batch does
            // not change the result.
            c_spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.NonPremultiplied);

            // Outer rectangles draw first and inner ones after, but since they touch without
            // overlapping each keeps its own color.
            for (int i = 0; i < c_outerRectangles.Length; ++i)
            {
                c_spriteBatch.Draw(c_pixel, c_outerRectangles[i], c_borderOuterColor);
            }

            for (int i = 0; i < c_innerRectangles.Length; ++i)
            {
                c_spriteBatch.Draw(c_pixel, c_innerRectangles[i], c_borderInnerColor);
            }

            c_spriteBatch.End();
        }
    }
}
