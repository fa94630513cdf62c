using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TextDrawer
{
    /// <summary>
    /// Draws text placed inside a rectangle by its horizontal and vertical alignment.
    /// </summary>
    public static class TextDrawer
    {
        public static void DrawText(SpriteBatch spriteBatch, SpriteFont font, string text, Rectangle rect,
            TextHorizontalAlignment horizontal, TextVerticalAlignment vertical, Color color)
        {
            DrawScaledText(spriteBatch, font, text, rect, horizontal, vertical, color, 1.0f, false);
        }

        /// <summary>
        /// Scales the rectangle and the text together, about the rectangle's centre when
        /// aboutCentre is set, otherwise about its top left corner.
        /// </summary>
        public static void DrawScaledText(SpriteBatch spriteBatch, SpriteFont font, string text, Rectangle rect,
            TextHorizontalAlignment horizontal, TextVerticalAlignment vertical, Color color, float scale, bool aboutCentre)
        {
            float width = rect.Width * scale;
            float height = rect.Height * scale;
            float left = rect.X;
            float top = rect.Y;
            if (aboutCentre)
            {
                left += (rect.Width - width) / 2;
                top += (rect.Height - height) / 2;
            }

            Vector2 size = font.MeasureString(text) * scale;
            Vector2 pos = new Vector2(left, top);
            if (horizontal == TextHorizontalAlignment.Center)
                pos.X += (width - size.X) / 2;
            else if (horizontal == TextHorizontalAlignment.Right)
                pos.X += width - size.X;
            if (vertical == TextVerticalAlignment.Center)
                pos.Y += (height - size.Y) / 2;
            else if (vertical == TextVerticalAlignment.Bottom)
                pos.Y += height - size.Y;

            spriteBatch.DrawString(font, text, pos, color, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.0f);
        }

        /// <summary>
        /// Breaks the text into lines at spaces so that each line fits the rectangle's width; a
        /// single word wider than that stays on a line of its own.
        /// </summary>
        public static string ChopWords(SpriteFont font, Rectangle rect, string text)
        {
            StringBuilder result = new StringBuilder();
            string line = "";
            foreach (string word in text.Split(' '))
            {
                string longer = line.Length == 0 ? word : line + " " + word;
                if (line.Length > 0 && font.MeasureString(longer).X > rect.Width)
                {
                    result.Append(line).Append('\n');
                    line = word;
                }
                else
                {
                    line = longer;
                }
            }
            return result.Append(line).ToString();
        }
    }
}
