/*
 * A drawable game component runs the credits screen: fireworks on a black background, a column of
 * title lines on the left, each matching credit line to the right, and a pulsing button prompt.
 * Initialize loads fonts and the fade shader, lays out the text rectangles, creates the scrolling
 * background and fireworks, and registers the button as a separate component. Update advances the
 * background, now and then launches a firework, and on a B or Back press queues a fade, removes
 * the button and moves to Finished. Callers read CurrentState to learn when the screen is done.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Fireworks;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;
using TextDrawer;
using StackXNA;

namespace PebbleDash2
{
    public class Credits : DrawableGameComponent
    {
        public enum State
        {
            Showing,
            Finished
        }

        /// <summary>
        /// Update draws from this every frame to decide whether to launch a firework.
        /// </summary>
        Random rnd = new Random();

        /// <summary>
        /// This ContentManager is separate from Game.Content but shares its service provider and
        /// root directory.
        /// </summary>
        ContentManager content;
        SpriteBatch spriteBatch = null;
        SpriteFont spriteFontTitles;
        SpriteFont spriteFontCredits;
        Effect fadeEffect;

        Fireworks.Fireworks fireworks;
        ScrollingBackground background = null;

        string[] titles;
        string[] credits;

        Rectangle[] titleRects;
        Rectangle[] creditRects;

        const int titleSpacing = 70;
        const int creditSpacing = 70;

        PulseButton button;
        /// <summary>
        /// Only Initialize sets Showing, and Update moves it to Finished once, on the first frame B
        /// or Back is held.
        /// </summary>
        State state;

        public Credits(Game game)
            : base(game)
        {
            DrawOrder = ZOrder.Credits;
        }

        public State CurrentState
        {
            get
            {
                return state;
            }
        }

        public override void Initialize()
        {
            this.content = new ContentManager(Game.Content.ServiceProvider, Game.Content.RootDirectory);
            spriteBatch = new SpriteBatch(Game.GraphicsDevice);
            spriteFontTitles = content.Load<SpriteFont>("score");
            spriteFontCredits = content.Load<SpriteFont>("Navigation");
            fadeEffect = content.Load<Effect>("fade");

            titles = new string[] { "Programming .....", "Level Design .....", "Music .....", "Sound Fx .....", "Additional Support", "Thanks to ....." };
            credits = new string[] { "aLEX mORGAN", "aLEX mORGAN", "tUNEHOUSE (WWW.TUNEHOUSE.EXAMPLE)", "sOUNDSNAP.COM", "sAM rIVERS", "jORDAN bLAKE\nkIM, j-p AND rOBIN" };

            // Each title sits 70 pixels below the previous one, starting at (200, 50); for
            // example, the third title starts at y = 190. All titles share the width of 680 and
            // height of 600.
            titleRects = new Rectangle[titles.Length];

            titleRects[0] = new Rectangle(200, 50, 680, 600);
            for (int i = 1; i < titles.Length; ++i)
                titleRects[i] = new Rectangle(titleRects[i - 1].X, titleRects[i - 1].Y + titleSpacing, titleRects[i - 1].Width, titleRects[i - 1].Height);

            background = new ScrollingBackground(Game, content.Load<Texture2D>("background2"));
            background.Initialize();

            creditRects = new Rectangle[credits.Length];

            // Credits start 30 pixels lower than titles, so each credit lies just below its title,
            // and they are right-aligned against x = 1100 (600 + 500). For example, the last
            // credit starts at y = 80 + 5 × 70 = 430.
            creditRects[0] = new Rectangle(600, 80, 500, 600);
            for (int i = 1; i < credits.Length; ++i)
                creditRects[i] = new Rectangle(creditRects[i - 1].X, creditRects[i - 1].Y + creditSpacing, creditRects[i - 1].Width, creditRects[i - 1].Height);

            fireworks = new Fireworks.Fireworks(Game, fadeEffect);
            fireworks.Initialize();

            // The button is added to Game.Components, so the game updates and draws it on its own;
            // the reference is kept only so Update can remove it when the screen finishes.
            Game.Components.Add(button = new PulseButton(Game, PulseButton.Button.B, PulseButton.StandardActions, new Vector2(1050, 600)));

            state = State.Showing;

            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            GamePadState gamePadState = Game1.gamePadState;

            if (background != null)
                background.Update(gameTime);

            // rnd.Next(100) returns 0 to 99, so a firework is added on about one frame in a
            // hundred.
            if (rnd.Next(100) == 1)
                fireworks.AddFirework();

            // This check runs only while showing, so holding either button finishes the screen
            // once.
            if (state == State.Showing && (gamePadState.Buttons.B == ButtonState.Pressed || gamePadState.Buttons.Back == ButtonState.Pressed))
            {
                // One fade transition is queued as the screen finishes.
                Game.Components.Add(new Transition.FadeInOut(Game));
                state = State.Finished;
                Game.Components.Remove(button);
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // Once the state is Finished, the preprocess step is skipped, but fireworks.Draw below
            // still runs every frame.
            if (state != State.Finished)
                fireworks.DrawPreProcess();
            
            // The clear comes before fireworks.Draw and the text batch, so the fireworks form the
            // bottom layer under the text.
            GraphicsDevice.Clear(Color.Black);
            fireworks.Draw(gameTime);

            // SaveStateMode.SaveState restores the graphics device state at End, so this batch
            // does not disturb the state the fireworks left.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);

            for (int i = 0; i < titles.Length; ++i)
                TextDrawer.TextDrawer.DrawText(spriteBatch, spriteFontTitles, titles[i], titleRects[i], TextDrawer.TextHorizontalAlignment.Left, TextDrawer.TextVerticalAlignment.Top, Color.LightBlue);

            // Credits use the titles font too, and they are right-aligned within their rectangles.
            for (int i = 0; i < credits.Length; ++i)
                TextDrawer.TextDrawer.DrawText(spriteBatch, spriteFontTitles, credits[i], creditRects[i], TextDrawer.TextHorizontalAlignment.Right, TextDrawer.TextVerticalAlignment.Top, Color.WhiteSmoke);

            // Only this fixed label uses the credits font.
            spriteBatch.DrawString(spriteFontCredits, "[ BACK ]", new Vector2(850, 580), Color.WhiteSmoke);

            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
