/*
 * Runs a pad-driven menu as a drawable component. Each Update reads the shared Game1.gamePadState,
 * moves a wrapping highlight with key-repeat timing and flips toggle options. On A, B or Back it
 * calls Finish, which stores the chosen index and sets the state to Finished. The owner polls
 * CurrentState and SelectedItem, and the menu never removes itself. Initialize decides whether a
 * press already held at opening waits for a release. In trial mode with buy-now allowed it also
 * adds a PulseButton component that Finish and Dispose take out again.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using pebbledashCommonLib;

namespace PebbleDash2
{
    /// <summary>
    /// A list of options drawn over the game. Up and down move the highlight, A chooses the
    /// highlighted option (or flips a toggle), B or Back finishes with the cancel item.
    /// </summary>
    public class GenericMenu : DrawableGameComponent
    {
        /// <summary>
        /// Only Finish moves this from Choosing to Finished, and nothing moves it back, so a menu
        /// serves one choice.
        /// </summary>
        public enum State
        {
            Choosing,
            Finished
        }

        public class MenuOption
        {
            public string Text;

            public MenuOption(string text)
            {
                Text = text;
            }

            public virtual string DisplayText
            {
                get { return Text; }
            }
        }

        public class ToggleMenuOption : MenuOption
        {
            public bool IsOn;
            private string onText;
            private string offText;

            public ToggleMenuOption(string label, string on, string off, bool isOn)
                : base(label)
            {
                onText = on;
                offText = off;
                IsOn = isOn;
            }

            public override string DisplayText
            {
                // For example, label "Music", on "On" and off "Off" with IsOn false shows "Music:
                // Off".
                get { return Text + ": " + (IsOn ? onText : offText); }
            }
        }

        private SpriteBatch spriteBatch;
        private Texture2D texBackground;
        private SpriteFont font;
        /// <summary>
        /// Needs at least one entry: Update reads options[highlighted] every frame, so an empty
        /// array throws there.
        /// </summary>
        private MenuOption[] options;
        private Vector2 position;
        private int spacing;
        /// <summary>
        /// Reported as SelectedItem on B or Back; it is not checked against the options' range.
        /// </summary>
        private int cancelItem;
        private bool allowBuyNow;
        private Vector2 buyNowPosition;
        /// <summary>
        /// Null unless Initialize found trial mode with buy-now allowed; the X branch of Update
        /// tests for this.
        /// </summary>
        private PulseButton buyNowButton;
        /// <summary>
        /// Holds the next allowed repeat time per direction and for the buy menu, plus the flags
        /// that make a held A or B/Back wait for a release.
        /// </summary>
        private MoveTimers moveTimers = new MoveTimers();
        private int highlighted;
        private int selectedItem = -1;
        private State state = State.Choosing;

        public GenericMenu(Game game, SpriteBatch spBatch, Texture2D background, SpriteFont menuFont, MenuOption[] menuOptions,
            Vector2 pos, int optionSpacing, int cancel, bool canBuyNow, Vector2 buyNowPos)
            : base(game)
        {
            spriteBatch = spBatch;
            texBackground = background;
            font = menuFont;
            options = menuOptions;
            position = pos;
            spacing = optionSpacing;
            cancelItem = cancel;
            allowBuyNow = canBuyNow;
            buyNowPosition = buyNowPos;
            DrawOrder = ZOrder.PauseMenu;
        }

        /// <summary>
        /// Builds one plain MenuOption per string, in the same order.
        /// </summary>
        public static MenuOption[] DefaultMenuFromStrings(string[] strings)
        {
            MenuOption[] menuOptions = new MenuOption[strings.Length];
            for (int i = 0; i < strings.Length; i++)
            {
                menuOptions[i] = new MenuOption(strings[i]);
            }
            return menuOptions;
        }

        public State CurrentState
        {
            get { return state; }
        }

        /// <summary>
        /// -1 until an item is chosen.
        /// </summary>
        public int SelectedItem
        {
            get { return selectedItem; }
        }

        public override void Initialize()
        {
            // A press already held when the menu opens must be let go before it counts.
            GamePadButtons buttons = Game1.gamePadState.Buttons;
            moveTimers.WaitOnReleaseAdvance = buttons.A == ButtonState.Pressed;
            // B and Back share one flag, and Update clears it only when both are released.
            moveTimers.WaitOnReleaseBack = buttons.B == ButtonState.Pressed || buttons.Back == ButtonState.Pressed;

            if (allowBuyNow && Guide.IsTrialMode)
            {
                // Added as its own component so the game updates and draws it apart from the menu.
                Game.Components.Add(buyNowButton = new PulseButton(Game, PulseButton.Button.X, PulseButton.StandardActions, buyNowPosition));
            }

            base.Initialize();
        }

        /// <summary>
        /// True on the first frame a direction is held, then every MoveTimeWait ms while it stays held.
        /// </summary>
        private bool Held(GamePadState pad, Buttons dpad, Buttons stick, ref double nextMove, double now)
        {
            if (!pad.IsButtonDown(dpad) && !pad.IsButtonDown(stick, Player.ToleranceDpadAsThumbstick))
            {
                // Letting go resets the timer, so a new press moves at once instead of waiting out
                // the repeat delay.
                nextMove = 0;
                return false;
            }
            if (nextMove > now)
            {
                return false;
            }
            // The next repeat comes one MoveTimeWait after this move; frames before then return
            // false at the check above.
            nextMove = now + MoveTimers.MoveTimeWait;
            return true;
        }

        private void Finish(int item)
        {
            // SelectedItem becomes the highlighted index for A, or cancelItem for B/Back.
            selectedItem = item;
            state = State.Finished;
            Game.Components.Remove(buyNowButton);
        }

        public override void Update(GameTime gameTime)
        {
            if (state == State.Finished)
            {
                // A finished menu ignores input and skips base.Update.
                return;
            }

            GamePadState pad = Game1.gamePadState;
            double now = gameTime.TotalGameTime.TotalMilliseconds;

            // A released button clears its wait flag, whether Initialize or a toggle flip set it,
            // so the next press of that button counts.
            if (pad.Buttons.A == ButtonState.Released)
                moveTimers.WaitOnReleaseAdvance = false;
            if (pad.Buttons.B == ButtonState.Released && pad.Buttons.Back == ButtonState.Released)
                moveTimers.WaitOnReleaseBack = false;

            if (Held(pad, Buttons.DPadUp, Buttons.LeftThumbstickUp, ref moveTimers.MoveUp, now))
                highlighted = (highlighted + options.Length - 1) % options.Length;
            if (Held(pad, Buttons.DPadDown, Buttons.LeftThumbstickDown, ref moveTimers.MoveDown, now))
                highlighted = (highlighted + 1) % options.Length;

            // Read after the moves, so left, right and A act on the option highlighted this frame.
            ToggleMenuOption toggle = options[highlighted] as ToggleMenuOption;
            // Both calls run every frame rather than inside one || condition. That way each side's
            // repeat timer is set or reset even when the other side is held or the option is not a
            // toggle.
            bool left = Held(pad, Buttons.DPadLeft, Buttons.LeftThumbstickLeft, ref moveTimers.MoveLeft, now);
            bool right = Held(pad, Buttons.DPadRight, Buttons.LeftThumbstickRight, ref moveTimers.MoveRight, now);
            if (toggle != null && (left || right))
                toggle.IsOn = !toggle.IsOn;

            // A on a toggle flips it and sets the wait flag, so holding A flips only once; A on a
            // plain option finishes with its index. A is checked first, so it wins over B or Back
            // in the same frame.
            if (pad.Buttons.A == ButtonState.Pressed && !moveTimers.WaitOnReleaseAdvance)
            {
                if (toggle != null)
                {
                    toggle.IsOn = !toggle.IsOn;
                    moveTimers.WaitOnReleaseAdvance = true;
                }
                else
                {
                    Finish(highlighted);
                }
            }
            else if ((pad.Buttons.B == ButtonState.Pressed || pad.Buttons.Back == ButtonState.Pressed) && !moveTimers.WaitOnReleaseBack)
            {
                Finish(cancelItem);
            }
            else if (buyNowButton != null && pad.Buttons.X == ButtonState.Pressed && moveTimers.BuyGame < now)
            {
                moveTimers.BuyGame = now + MoveTimers.MoveTimeWait;
                Helpers.ShowBuyMenu(Game, Game1.CurrentPlayer);
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // Draw does not look at state, so the menu keeps drawing after Finish for as long as
            // it stays a visible component.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
            if (texBackground != null)
            {
                spriteBatch.Draw(texBackground, position, Color.White);
            }
            for (int i = 0; i < options.Length; i++)
            {
                // Option i is drawn i * spacing below position, which is also the background's
                // top-left corner; with spacing 40 the third option (i = 2) is 80 pixels down.
                spriteBatch.DrawString(font, options[i].DisplayText, position + new Vector2(0, i * spacing),
                    i == highlighted ? Color.Gold : Color.WhiteSmoke);
            }
            spriteBatch.End();

            base.Draw(gameTime);
        }

        protected override void Dispose(bool disposing)
        {
            // Takes the buy button out also when the menu is disposed before a choice is made.
            Game.Components.Remove(buyNowButton);
            base.Dispose(disposing);
        }
    }
}
