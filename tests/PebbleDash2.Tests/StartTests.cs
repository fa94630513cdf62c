/*
 * Runs a new game to the title prompt, where the current player is Four, presses A on pad 1, and
 * checks the player becomes One, a loading screen shows, then the main menu at level 1.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace PebbleDash2.Tests
{
    public class StartTests
    {
        [Fact]
        public void TitlePromptThenAOpensMainMenuAtLevelOne()
        {
            Game1 game = Driver.NewGame();
            Driver.RunUntilScreen(game, "to start");
            Assert.Equal(PlayerIndex.Four, Game1.CurrentPlayer);

            Driver.Press(game, 1, Buttons.A);
            Assert.Equal(PlayerIndex.One, Game1.CurrentPlayer);
            Assert.Contains("LOADING - PLEASE WAIT", Driver.Screen(game));

            Driver.RunUntilScreen(game, "EXIT GAME");
            Assert.Equal("LEVEL: 1 | PLAY LEVEL | OPTIONS | EXIT GAME", Driver.Screen(game));
        }
    }
}
