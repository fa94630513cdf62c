using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace StackXNA
{
    /// <summary>
    /// A background texture whose offset scrolls a little every update, wrapping at the texture's
    /// size.
    /// </summary>
    public class ScrollingBackground : GameComponent
    {
        /// <summary>
        /// Pixels per millisecond, on both axes.
        /// </summary>
        private const float ScrollSpeed = 0.05f;

        private Texture2D texture;
        private Vector2 offset;

        public ScrollingBackground(Game game, Texture2D tex)
            : base(game)
        {
            texture = tex;
        }

        public override void Update(GameTime gameTime)
        {
            float move = ScrollSpeed * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            offset.X = (offset.X + move) % texture.Width;
            offset.Y = (offset.Y + move) % texture.Height;

            base.Update(gameTime);
        }
    }
}
