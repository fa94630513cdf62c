/*
 * Shows a controller button image that swells and shrinks on a script of actions, then removes
 * itself. Update runs the current action each frame. Pulse actions change the scale at a fixed
 * rate per millisecond, kept between 1 and 3, while wait actions hold it. Each action lasts the
 * time GetWaitTime gives, and once that deadline passes the next action starts. Loop jumps back to
 * the first action; running past the end of the array removes and disposes the component.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace PebbleDash2
{
    public class PulseButton : DrawableGameComponent
    {
        public enum Actions
        {
            PulseUp,
            PulseDown,
            WaitShort,
            WaitLong,
            Loop
        }

        /// <summary>
        /// Two quick pulses, a short pause, two more pulses and a long pause, repeated forever.
        /// </summary>
        public static Actions[] StandardActions =
            {
                Actions.PulseUp,
                Actions.PulseDown,
                Actions.WaitShort,
                Actions.PulseUp,
                Actions.PulseDown,
                Actions.WaitLong,
                Actions.Loop
            };

        public enum Button
        {
            A,
            B,
            X,
            SmallA
        }

        private const double WaitShort = 200.0;
        private const double WaitLong = 2000.0;
        private const double WaitPulse = 300.0;

        /// <summary>
        /// Static, so all buttons share one content manager, created by the first button to
        /// initialise.
        /// </summary>
        private static ContentManager content;
        private SpriteBatch spriteBatch;
        private Texture2D texButton;
        private int curAction;
        private double nextWaitTime;
        private Button button;
        private Actions[] actions;
        private float scale = 1f;
        /// <summary>
        /// Scale change per millisecond. Over a 300 ms pulse that is 0.24, so a pulse goes from 1
        /// to 1.24 and back.
        /// </summary>
        private float scaleFactor = 0.0008f;
        private Vector2 position;
        private Vector2 centreOrigin;

        public PulseButton(Game game, Button buttonToShow, Actions[] actionsToPerform, Vector2 pos) : base(game)
        {
            button = buttonToShow;
            actions = actionsToPerform;
            position = pos;
            DrawOrder = ZOrder.PulseButton;
        }

        public override void Initialize()
        {
            if (content == null) {
                content = new ContentManager(Game.Content.ServiceProvider, Game.Content.RootDirectory);
            }
            spriteBatch = new SpriteBatch(Game.GraphicsDevice);

            switch (button)
            {
                case Button.A:
                    texButton = content.Load<Texture2D>(@"XboxController\ButtonA");
                    break;
                case Button.B:
                    texButton = content.Load<Texture2D>(@"XboxController\ButtonB");
                    break;
                case Button.X:
                    texButton = content.Load<Texture2D>(@"XboxController\ButtonX");
                    break;
                case Button.SmallA:
                    texButton = content.Load<Texture2D>(@"XboxController\SmallButtonA");
                    break;
            }

            // Drawing about the centre makes the image grow evenly around position.
            centreOrigin = new Vector2(texButton.Width / 2, texButton.Height / 2);
            
            base.Initialize();
        }

        private double GetWaitTime(Actions action)
        {
            switch (action) {
                case Actions.PulseDown:
                case Actions.PulseUp:
                    return WaitPulse;
                case Actions.WaitShort:
                    return WaitShort;
                case Actions.WaitLong:
                    return WaitLong;
            }
            // Loop, and any other value, takes no time.
            return 0;
        }

        public override void Update(GameTime gameTime)
        {
            switch (actions[curAction])
            {
                case Actions.PulseUp:
                    scale += ((float)gameTime.ElapsedGameTime.TotalMilliseconds * scaleFactor);
                    break;
                case Actions.PulseDown:
                    scale -= ((float)gameTime.ElapsedGameTime.TotalMilliseconds * scaleFactor);
                    break;
                // Loop resets to the first action and sets its deadline in the same frame, so the
                // check below doesn't advance past it.
                case Actions.Loop:
                    curAction = 0;
                    nextWaitTime = gameTime.TotalGameTime.TotalMilliseconds + GetWaitTime(actions[curAction]);
                    break;
            }

            // Clamping brings the resting size back to exactly 1 even if a shrink runs a frame
            // longer than the growth before it.
            scale = MathHelper.Clamp(scale, 1f, 3f);

            if (nextWaitTime == 0)
            {
                // A zero deadline means none is set yet; it is then based on total time, so the
                // first action gets its full time.
                nextWaitTime = gameTime.TotalGameTime.TotalMilliseconds + GetWaitTime(actions[curAction]);
            }

            // At most one action advances per frame, even when a frame overshoots a deadline by
            // more than the next action's time.
            if (nextWaitTime < gameTime.TotalGameTime.TotalMilliseconds) {
                curAction++;
                // A script without Loop ends here: the component takes itself out of the game and
                // disposes itself.
                if (curAction >= actions.Length) {
                    Game.Components.Remove(this);
                    Dispose();
                    return;
                }
                nextWaitTime = gameTime.TotalGameTime.TotalMilliseconds + GetWaitTime(actions[curAction]);
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);
            // Scale and centre origin together enlarge the image around position.
            spriteBatch.Draw(texButton, position, null, Color.White, 0, centreOrigin, scale, SpriteEffects.None, 0.0f);
            spriteBatch.End();
            base.Draw(gameTime);
        }

    }
}
