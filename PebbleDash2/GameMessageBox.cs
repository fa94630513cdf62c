/*
 * A pop-up message box that scales in from its centre, waits, then scales out before removing and
 * disposing of itself. Initialize loads the shared assets once, lays out the box, its text and
 * button positions around the point (640, 360), and wraps the upper-cased text. Update runs a
 * three-step state machine, Expand then Display then Shrink, driven by elapsed milliseconds. While
 * in Display, A closes the box when the user may exit; when buy-now is allowed, X opens the buy
 * menu and leaving trial mode closes it. FinishDisplaying forces Shrink from code, and the A and X
 * buttons are separate game components added and removed here.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace PebbleDash2
{
    public class GameMessageBox : DrawableGameComponent
    {
        /// <summary>
        /// Scale change per millisecond; growing from 0.1 to 1.0 takes 0.9 / 0.005 = 180 ms, and
        /// shrinking from 1.0 to 0 takes 200 ms.
        /// </summary>
        private const float ScaleFactor = 0.005f;
        /// <summary>
        /// Inset of the text rectangle from the box's left edge, applied on both the left and right
        /// sides.
        /// </summary>
        private const int TextXSpacing = 20;
        /// <summary>
        /// Inset from the top edge only; the text rectangle keeps the full remaining height down to
        /// the box's bottom.
        /// </summary>
        private const int TextYSpacing = 25;

        private PulseButton button;
        SpriteBatch spriteBatch;

        // Static resources so they are not reloaded each time the constructor is called
        private static ContentManager content;
        private static Texture2D texBg;
        private static SpriteFont displayFont;

        private string displayedText;
        /// <summary>
        /// Lower-case copy of the already wrapped text, drawn in grey beneath the upper-case copy
        /// in Draw.
        /// </summary>
        private string displayedTextLower;

        private float scale;
        private Rectangle textDestRect;

        private Vector2 pos;
        private Vector2 origin;

        private Vector2 vecButtonPos;

        enum State
        {
            Expand,
            Display,
            Shrink
        }

        /// <summary>
        /// When false, no A button is shown, and the box closes only through FinishDisplaying or,
        /// with buy-now allowed, through trial mode ending.
        /// </summary>
        private bool userCanExit;

        private bool allowBuyNow;
        private Rectangle buyGameRect;
        private PulseButton buyNowButton;

        /// <summary>
        /// Trial state captured in Initialize, compared on each Display update to notice trial mode
        /// ending while the box is open.
        /// </summary>
        private bool guideWasTrialMode;

        private State state;
        /// <summary>
        /// Stays false until A is seen released once, so an A press still held from before the box
        /// appeared does not dismiss it at once.
        /// </summary>
        private bool buttonAReleased;

        public GameMessageBox(Game game, string text, bool userExit, bool canBuyNow)
            : base(game)
        {
            DrawOrder = 100;
            displayedText = text.ToUpper();
            userCanExit = userExit;
            allowBuyNow = canBuyNow;
        }

        public override void Initialize()
        {
            // Only the first box to initialize loads the assets; later boxes reuse the static
            // fields.
            if (content == null)
            {
                content = new ContentManager(
                    Game.Content.ServiceProvider,
                    Game.Content.RootDirectory);

                texBg = content.Load<Texture2D>("menuBox");
                displayFont = content.Load<SpriteFont>("messagebox");
            }

            int w, h;
            w = texBg.Width;
            h = texBg.Height;

            // Top-left corner of the box centred on (640, 360), the same point used as pos; a
            // 400x200 texture gives x = 440, y = 260.
            int x = 640 - w / 2,
                y = 360 - h / 2;
            
            // The A button sits 40 pixels in from the box's bottom-right corner.
            vecButtonPos = new Vector2(x + w - 40, y + h - 40);
            // Drawing about the texture centre makes scaling grow and shrink the box around (640,
            // 360) rather than around its top-left corner.
            origin = new Vector2(w / 2, h / 2);
            spriteBatch = new SpriteBatch(Game.GraphicsDevice);
            textDestRect = new Rectangle(x + TextXSpacing, y + TextYSpacing,
                w - TextXSpacing - TextXSpacing, h - TextYSpacing);

            guideWasTrialMode = Guide.IsTrialMode;
            if (allowBuyNow && Guide.IsTrialMode)
            {
                // The buy-now text area starts 40 pixels left of the box, ends at its right edge,
                // and begins 30 pixels below the box's bottom.
                buyGameRect = new Rectangle(
                    x - TextXSpacing - TextXSpacing,
                    h + y + 30,
                    w + TextXSpacing + TextXSpacing,
                    h);

                // The X button is added at once, unlike the A button, which waits until Expand
                // finishes.
                Game.Components.Add(buyNowButton = new PulseButton(Game,
                    PulseButton.Button.X, PulseButton.StandardActions,
                    new Vector2(x + (w/2) - 140, y + h + 50)));
            }

            pos = new Vector2(640, 360);
            scale = 0.1f;
            state = State.Expand;
            // Wrapping is measured against textDestRect; the lower-case copy is made afterwards so
            // both drawn copies share the same line breaks.
            displayedText = TextDrawer.TextDrawer.ChopWords(
                displayFont, textDestRect, displayedText);
            displayedTextLower = displayedText.ToLower();

            base.Initialize();
        }

        /// <summary>
        /// For "when you die you want to see the death message box"
        /// </summary>
        public void FinishDisplaying()
        {
            Game.Components.Remove(button);
            // Works from any state; if called during Expand, the box shrinks from its current
            // scale, and the A button is never created because Expand no longer runs.
            Game.Components.Remove(buyNowButton);
            state = State.Shrink;
        }

        public override void Update(GameTime gameTime)
        {
            float timeElapsed = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            // Latch for the A release described at the field; once set it stays set for the life
            // of the box.
            if (!buttonAReleased)
            {
                if (Game1.gamePadState.Buttons.A == ButtonState.Released)
                {
                    buttonAReleased = true;
                }
            }

            switch (state)
            {
                case State.Expand:
                    // The scale is capped at 1.0 in the same step that switches to Display, so the
                    // box never overshoots its full size.
                    scale += ScaleFactor * timeElapsed;
                    if (scale > 1.0f)
                    {
                        scale = 1.0f;
                        state = State.Display;
                        if (userCanExit)
                        {
                            Game.Components.Add(button = new PulseButton(Game,
                                PulseButton.Button.SmallA,
                                PulseButton.StandardActions, vecButtonPos));
                        }
                    }
                    break;
                case State.Display:
                    if (allowBuyNow)
                    {
                        // Trial mode has ended since Initialize, so both buttons are removed and
                        // the box starts shrinking.
                        if (guideWasTrialMode && !Guide.IsTrialMode)
                        {
                            Game.Components.Remove(button);
                            Game.Components.Remove(buyNowButton);
                            state = State.Shrink;
                        }

                        // Checked on every update, so ShowBuyMenu is called on each update in
                        // which X is held down.
                        if (GamePad.GetState(Game1.CurrentPlayer).Buttons.X == ButtonState.Pressed)
                        {
                            Helpers.ShowBuyMenu(Game, Game1.CurrentPlayer);
                        }
                    }

                    if (userCanExit)
                    {
                        // The press is read from the live pad state, while the release latch reads
                        // the shared Game1.gamePadState.
                        if (GamePad.GetState(Game1.CurrentPlayer).Buttons.A ==
                            ButtonState.Pressed && buttonAReleased)
                        {
                            Game.Components.Remove(button);
                            Game.Components.Remove(buyNowButton);
                            state = State.Shrink;
                        }
                    }
                    break;
                case State.Shrink:
                    // Once the scale passes zero, the component removes itself from the game and
                    // disposes.
                    scale -= ScaleFactor * timeElapsed;
                    if (scale < 0.0f)
                    {
                        scale = 0.0f;
                        Game.Components.Remove(this);
                        Dispose();
                    }
                    break;
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend,
                SpriteSortMode.Deferred, SaveStateMode.SaveState);

            spriteBatch.Draw(texBg, pos, null, Color.White, 0.0f, origin, scale,
                SpriteEffects.None, 0.0f);

            // The grey lower-case pass is drawn first and the black upper-case pass second, over
            // the same rectangle and scale, so the black text lies on top.
            TextDrawer.TextDrawer.DrawScaledText(spriteBatch, displayFont,
                displayedTextLower,
                textDestRect, TextDrawer.TextHorizontalAlignment.Center,
                TextDrawer.TextVerticalAlignment.Top, Color.SlateGray, scale, true);
            TextDrawer.TextDrawer.DrawScaledText(spriteBatch, displayFont,
                displayedText,
                textDestRect, TextDrawer.TextHorizontalAlignment.Center,
                TextDrawer.TextVerticalAlignment.Top, Color.Black, scale, true);

            // Checked live on each frame, so the prompt disappears as soon as trial mode ends.
            if (allowBuyNow && Guide.IsTrialMode)
            {
                // The run of spaces leaves a gap in the sentence; the X button added in Initialize
                // is placed just below the top of this rectangle.
                TextDrawer.TextDrawer.DrawText(spriteBatch, displayFont,
                    "press       to unlock all levels!", buyGameRect,
                    TextDrawer.TextHorizontalAlignment.Left,
                    TextDrawer.TextVerticalAlignment.Top,
                    new Color(0xBC, 0x9B, 0x26));

                TextDrawer.TextDrawer.DrawText(spriteBatch, displayFont,
                    "PRESS       TO UNLOCK ALL LEVELS!", buyGameRect,
                    TextDrawer.TextHorizontalAlignment.Left,
                    TextDrawer.TextVerticalAlignment.Top,
                    Color.Black);
            }

            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
