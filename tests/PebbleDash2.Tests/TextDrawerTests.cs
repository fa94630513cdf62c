/*
 * Draws strings with TextDrawer on a new game's graphics device and reads back where each landed,
 * checking alignment in a rectangle, scaling about its centre and wrapping by ChopWords; each
 * expected number follows from the score font's text sizes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;
using Drawer = TextDrawer.TextDrawer;
using H = TextDrawer.TextHorizontalAlignment;
using V = TextDrawer.TextVerticalAlignment;

namespace PebbleDash2.Tests
{
    /// <summary>
    /// TextDrawer places text by its alignments and breaks it at spaces; the score font is 12 pixels
    /// a character and 24 a line.
    /// </summary>
    public class TextDrawerTests
    {
        private readonly Game1 game = Driver.NewGame();
        private readonly SpriteFont font;
        private readonly SpriteBatch batch;
        private readonly Rectangle rect = new Rectangle(100, 200, 300, 100);

        public TextDrawerTests()
        {
            game.Tick();
            font = game.Content.Load<SpriteFont>("score");
            batch = new SpriteBatch(game.GraphicsDevice);
            game.GraphicsDevice.Clear(Color.Black);
        }

        private Vector2 Drawn(int index)
        {
            return game.GraphicsDevice.FrameTexts[index].Position;
        }

        [Fact]
        public void TextIsPlacedInTheRectangleByItsAlignments()
        {
            Drawer.DrawText(batch, font, "ABCDE", rect, H.Left, V.Top, Color.White);
            Drawer.DrawText(batch, font, "ABCDE", rect, H.Center, V.Center, Color.White);
            Drawer.DrawText(batch, font, "ABCDE", rect, H.Right, V.Bottom, Color.White);
            Drawer.DrawText(batch, font, "AB\nCD", rect, H.Right, V.Bottom, Color.White);

            Assert.Equal(new Vector2(100, 200), Drawn(0));
            // ABCDE is 60 by 24: centred, x = 100 + (300−60)/2 = 220 and y = 200 + (100−24)/2 =
            // 238; bottom-right gives 400−60 = 340 and 300−24 = 276.
            Assert.Equal(new Vector2(220, 238), Drawn(1));
            Assert.Equal(new Vector2(340, 276), Drawn(2));
            // Two lines of two characters are 24 by 48, so x = 400−24 = 376 and y = 300−48 = 252.
            Assert.Equal(new Vector2(376, 252), Drawn(3));
        }

        [Fact]
        public void ScaledTextShrinksAboutTheRectangleCentre()
        {
            Drawer.DrawScaledText(batch, font, "ABCDE", rect, H.Left, V.Top, Color.White, 0.5f, true);
            Drawer.DrawScaledText(batch, font, "ABCDE", rect, H.Left, V.Top, Color.White, 0.5f, false);

            // With true the rectangle halves about its centre (250,250) to 150 by 50 at (175,225);
            // with false the top-left stays at (100,200).
            Assert.Equal(new Vector2(175, 225), Drawn(0));
            Assert.Equal(new Vector2(100, 200), Drawn(1));
        }

        [Fact]
        public void ChopWordsBreaksAtSpacesSoEachLineFits()
        {
            Rectangle narrow = new Rectangle(0, 0, 120, 100);
            // 120 pixels hold ten characters: ONE TWO THREE would be 13, so it breaks, while THREE
            // FOUR is exactly ten and fits.
            Assert.Equal("ONE TWO\nTHREE FOUR\nFIVE", Drawer.ChopWords(font, narrow, "ONE TWO THREE FOUR FIVE"));
            // A 15-character word wider than the line stays whole on its own line.
            Assert.Equal("A\nEXTRAORDINARILY\nB", Drawer.ChopWords(font, narrow, "A EXTRAORDINARILY B"));
        }
    }
}
