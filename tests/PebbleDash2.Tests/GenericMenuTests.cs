/*
 * Builds a three-item GenericMenu over a fresh game, with the last item replaced by a MUSIC on/off
 * toggle, then checks moving, choosing, toggling, cancelling, and buttons already held when the
 * menu opens. The highlighted item is read as the single text drawn in gold in the latest frame.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace PebbleDash2.Tests
{
    /// <summary>
    /// GenericMenu's rules, on a menu opened over a running game.
    /// </summary>
    public class GenericMenuTests
    {
        private Game1 game;
        /// <summary>
        /// The toggle is a field so the tests can read IsOn after input. It starts on.
        /// </summary>
        private GenericMenu.ToggleMenuOption toggle = new GenericMenu.ToggleMenuOption("MUSIC", "ON", "OFF", true);

        private GenericMenu Open(params Buttons[] held)
        {
            game = Driver.NewGame();
            // Pad one is made the current player, matching the 1 passed to Driver.Press.
            Game1.CurrentPlayer = PlayerIndex.One;
            // The buttons are held before the first tick, so they are already down when the menu
            // is added.
            Driver.Hold(held);
            game.Tick();
            GenericMenu.MenuOption[] options = GenericMenu.DefaultMenuFromStrings(new[] { "ONE", "TWO", "THREE" });
            options[2] = toggle;
            GenericMenu menu = new GenericMenu(game, new SpriteBatch(game.GraphicsDevice), null,
                game.Content.Load<SpriteFont>("MenuFont"), options, new Vector2(100, 50), 40, 1, false, Vector2.Zero);
            game.Components.Add(menu);
            game.Tick();
            return menu;
        }

        private string Highlighted()
        {
            // Single fails if no text, or more than one, is gold.
            return game.GraphicsDevice.FrameTexts.Single(t => t.Color == Color.Gold).Text;
        }

        [Fact]
        public void UpAndDownMoveTheHighlightRepeatingWhileHeld()
        {
            Open();
            Assert.Equal("ONE", Highlighted());
            // Items are drawn from y 50 at a spacing of 40, so the third lands at 50 + 2 × 40 =
            // 130.
            Assert.Equal(new Vector2(100, 130), game.GraphicsDevice.FrameTexts[2].Position);

            Driver.Press(game, 1, Buttons.DPadDown);
            Assert.Equal("TWO", Highlighted());
            // Held: one step at once, the next only after MoveTimeWait (300 ms, 18 frames).
            Driver.Press(game, 17, Buttons.DPadDown);
            Assert.Equal("MUSIC: ON", Highlighted());
            // Held up from MUSIC, the highlight steps to TWO at once and to ONE after 18 frames.
            // Twenty frames are too few for a third step.
            Driver.Press(game, 20, Buttons.LeftThumbstickUp);
            Assert.Equal("ONE", Highlighted());
            Driver.Press(game, 1, Buttons.DPadUp);
            // Up from ONE wraps round to the last item.
            Assert.Equal("MUSIC: ON", Highlighted());
        }

        [Fact]
        public void AChoosesTheHighlightedItemAndFinishes()
        {
            GenericMenu menu = Open();
            // SelectedItem stays -1 until an item is chosen.
            Assert.Equal(-1, menu.SelectedItem);
            Driver.Press(game, 1, Buttons.DPadDown);
            Driver.Press(game, 1, Buttons.A);
            Assert.Equal(GenericMenu.State.Finished, menu.CurrentState);
            Assert.Equal(1, menu.SelectedItem);
        }

        [Fact]
        public void AOnAToggleFlipsItOncePerPressAndTheMenuGoesOn()
        {
            GenericMenu menu = Open();
            Driver.Press(game, 1, Buttons.DPadUp);
            // A held for five frames flips the toggle only once, from on to off.
            Driver.Press(game, 5, Buttons.A);
            Assert.False(toggle.IsOn);
            Assert.Equal("MUSIC: OFF", Highlighted());
            // Left turns it back on, right off, and right on again, so it ends on.
            Driver.Press(game, 1, Buttons.DPadLeft);
            Driver.Press(game, 1, Buttons.DPadRight);
            Driver.Press(game, 1, Buttons.DPadRight);
            Assert.True(toggle.IsOn);
            Assert.Equal(GenericMenu.State.Choosing, menu.CurrentState);
            // Toggling never finishes the menu.
            Assert.Equal(-1, menu.SelectedItem);
        }

        [Fact]
        public void BOrBackFinishesWithTheCancelItem()
        {
            GenericMenu menu = Open();
            Driver.Press(game, 1, Buttons.Back);
            Assert.Equal(GenericMenu.State.Finished, menu.CurrentState);
            // Back finishes with item 1 even though the highlight is still on ONE.
            Assert.Equal(1, menu.SelectedItem);
        }

        [Fact]
        public void AOrBHeldWhenTheMenuOpensCountsOnlyAfterRelease()
        {
            GenericMenu menu = Open(Buttons.A, Buttons.B);
            // Holding A and B for ten more frames does nothing, because neither has been released
            // since the menu opened.
            Driver.Press(game, 10, Buttons.A, Buttons.B);
            Assert.Equal(GenericMenu.State.Choosing, menu.CurrentState);
            Driver.Press(game, 1, Buttons.A);
            Assert.Equal(GenericMenu.State.Finished, menu.CurrentState);
            // After the release a fresh A chooses the highlighted first item, index 0.
            Assert.Equal(0, menu.SelectedItem);
        }
    }
}
