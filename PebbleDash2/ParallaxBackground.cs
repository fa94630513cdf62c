/*
 * The component tiles a 240-pixel background across the screen and shifts the tile grid by the
 * camera position, so it scrolls as the camera moves.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PebbleDash2
{
    public class ParallaxBackground : DrawableGameComponent
    {
        /// <summary>
        /// Moving the camera by half a screen scrolls the tiles by one full 240-pixel tile.
        /// </summary>
        private const float HalfScreenWidth = 640;
        private const float HalfScreenHeight = 360;

        Texture2D texBg;
        SpriteBatch spriteBatch;
        Camera camera;

        public ParallaxBackground(Game game, Camera cam, SpriteBatch spBatch, Texture2D background)
            : base(game)
        {
            spriteBatch = spBatch;
            texBg = background;
            camera = cam;
            DrawOrder = ZOrder.Background;
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Texture, SaveStateMode.SaveState);

            // Camera X is reduced modulo 640 and scaled to 0 to 240. For example, X = 960 gives
            // 320 / 640 × 240 = 120. A negative camera position gives a negative remainder, which
            // the loops below lift into range.
            int xpos = (int)(camera.GetX() % HalfScreenWidth / HalfScreenWidth * 240);
            int ypos = (int)(camera.GetY() % HalfScreenHeight / HalfScreenHeight * 240);

            while (xpos < 0)
                xpos += 240;

            while (ypos < 0)
                ypos += 240;

            int xinc = Game1.ScreenWidth + xpos;
            int yinc = Game1.ScreenHeight + ypos;

            // Starting one offset before zero and ending one offset past the screen edge covers
            // the whole screen, including the partial tiles at both edges.
            for (int y = -ypos; y < yinc; y += 240)
            {
                for (int x = -xpos; x < xinc; x += 240)
                {
                    spriteBatch.Draw(texBg, new Vector2(x,y), Color.White);
                }
            }
            spriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
