/*
 * Counts drawn frames and shows the count for the last second as white text near the top of the
 * screen. Draw does both the counting and the display, so the figure measures draw calls, not
 * updates. Update adds nothing of its own.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace PebbleDash2
{
    public class FPSCounter : DrawableGameComponent
    {

        /// <summary>
        /// Seconds component of total game time at the last reset.
        /// </summary>
        protected int lastTime = 0;

        protected int fps = 0;

        private ContentManager content;
        private SpriteBatch spriteBatch;
        private SpriteFont spriteFont;
        protected string displayFPS = "";

        public FPSCounter(Game game)
            : base(game)
        {
            DrawOrder = ZOrder.FPS;
        }

        public override void Initialize()
        {
            // Its own content manager, so the font loads apart from the game's shared one.
            content = new ContentManager(Game.Content.ServiceProvider, Game.Content.RootDirectory);
            spriteBatch = new SpriteBatch(GraphicsDevice);

            spriteFont = content.Load<SpriteFont>("Numbers");
            
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);
            
            // Counted before the check, so the frame that opens a new second is added to the old
            // second's total.
            fps++;

            // Uses the Seconds component, which wraps to 0 each minute, so any change of second
            // ends the count.
            if (lastTime != gameTime.TotalGameTime.Seconds)
            {
                displayFPS = fps.ToString();
                fps = 0;
                lastTime = gameTime.TotalGameTime.Seconds;
            }

            // Until the first second has passed, displayFPS is empty and nothing shows.
            spriteBatch.DrawString(spriteFont, displayFPS, new Vector2(200, 20), Color.White);

            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
