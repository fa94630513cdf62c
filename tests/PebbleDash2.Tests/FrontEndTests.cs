/*
 * Drives the title screen, main menu, level picker, options, credits and buy prompt of a Game1
 * through Driver input, then reads what is drawn and the text the screen shows. Sounds are checked
 * by taking Driver.Mark before an action and searching the text from Driver.Since afterwards.
 * Saved state is checked two ways: through SaveData.data and through whether the save file exists.
 * The last test runs the built program as its own process, feeds it a script on standard input,
 * and checks its exit status and printed screen text.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace PebbleDash2.Tests
{
    /// <summary>
    /// The jobs of the title, main menu, options, credits and buy prompt, driven through Game1.
    /// </summary>
    public class FrontEndTests
    {
        /// <summary>
        /// From the main menu: down to OPTIONS and A, until the options menu shows the text.
        /// </summary>
        private static void OpenOptions(Game1 game, string shown)
        {
            // One step down from PLAY LEVEL reaches OPTIONS, so the helper expects the main menu's
            // highlight on PLAY LEVEL.
            Driver.Press(game, 1, Buttons.DPadDown);
            Driver.Press(game, 1, Buttons.A);
            Driver.RunUntilScreen(game, shown);
        }

        [Fact]
        public void TitleDropsTheLogoRunsFireworksAndStartOnAnyPadPicksIt()
        {
            // The mark is taken before the game exists, so the start of the menu music falls
            // inside the checked log.
            int mark = Driver.Mark();
            Game1 game = Driver.NewGame();
            game.Tick();
            // The logo is found by its texture width of 540. On the first frame its Y is still
            // above the top of the screen.
            float logoTop = game.GraphicsDevice.FrameDraws.First(d => d.Texture.Width == 540).Position.Y;
            Driver.RunUntilScreen(game, "Press        to start.");
            Assert.Contains("sound: play MenuMusic", Driver.Since(mark));
            Driver.Run(game, 2);
            // The logo has come down to rest (110 + 57 for its origin, plus its small rocking).
            float logoRest = game.GraphicsDevice.FrameDraws.First(d => d.Texture.Width == 540).Position.Y;
            Assert.True(logoTop < 0 && logoRest > 166 && logoRest < 168, logoTop + " " + logoRest);
            // The fireworks buffer and the pulsing A button are drawn.
            Assert.Contains(game.GraphicsDevice.FrameDraws, d => d.Texture.Width == 384 && d.Texture.Height == 256);
            Assert.Contains(game.GraphicsDevice.FrameDraws, d => d.Position.X == 750 && d.Position.Y == 525);

            // Start is pressed on pad two and released on the next tick. The test then expects pad
            // two to become the current player.
            GamePad.SetState(PlayerIndex.Two, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.Start));
            game.Tick();
            GamePad.SetState(PlayerIndex.Two, new GamePadState());
            Assert.Equal(PlayerIndex.Two, Game1.CurrentPlayer);
            // The loading text shows on the same tick as the press.
            Assert.Contains("LOADING - PLEASE WAIT", Driver.Screen(game));
            Driver.RunUntilScreen(game, "EXIT GAME");
        }

        [Fact]
        public void PickerStepsThroughUnlockedLevelsAndBPlaysThePickedOne()
        {
            Game1 game = Driver.AtMainMenu(3);
            Assert.StartsWith("LEVEL: 3 |", Driver.Screen(game));

            // Each press is paired with the level expected after it. The third LeftShoulder, at
            // level 1, leaves it at 1.
            Buttons[] presses = { Buttons.RightShoulder, Buttons.LeftShoulder, Buttons.LeftShoulder, Buttons.LeftShoulder, Buttons.RightShoulder };
            string[] levels = { "LEVEL: 3", "LEVEL: 2", "LEVEL: 1", "LEVEL: 1", "LEVEL: 2" };
            for (int i = 0; i < presses.Length; i++)
            {
                Driver.Press(game, 1, presses[i]);
                Driver.Run(game, 20);
                Assert.StartsWith(levels[i] + " |", Driver.Screen(game));
            }

            // After the sequence the picker stands at 2. B starts that level, and the private
            // curLevelNum is read back to confirm it.
            Driver.Press(game, 1, Buttons.B);
            Driver.Run(game, 3);
            Assert.NotNull(Driver.Level(game));
            Assert.Equal(2u, Driver.Field<uint>(game, "curLevelNum"));
        }

        [Fact]
        public void SavedProgressIsReadBackAtTheTitle()
        {
            Game1 game = Driver.NewGame();
            // The save is written after the game is created and before the title is reached. Its
            // two false flags show up later as MUSIC: OFF and SOUND: OFF.
            Driver.WriteSave(31, false, false);
            Driver.RunUntilScreen(game, "to start");
            Driver.Press(game, 1, Buttons.A);
            Driver.RunUntilScreen(game, "EXIT GAME");
            Assert.StartsWith("LEVEL: 1 |", Driver.Screen(game));

            OpenOptions(game, "MUSIC");
            Assert.Equal("LEVEL: 1 | MUSIC: OFF | SOUND: OFF | CREDITS | OK", Driver.Screen(game));
        }

        [Fact]
        public void OptionsToggleInPlaceAndOnlyOkKeepsAndSavesAChange()
        {
            Game1 game = Driver.AtMainMenu();
            OpenOptions(game, "MUSIC: ON | SOUND: ON");

            // A flips music in place; right flips it back, and again.
            Driver.Press(game, 1, Buttons.A);
            Driver.Run(game, 1);
            Assert.Contains("MUSIC: OFF | SOUND: ON", Driver.Screen(game));
            Driver.Press(game, 1, Buttons.DPadRight);
            Driver.Run(game, 1);
            Assert.Contains("MUSIC: ON | SOUND: ON", Driver.Screen(game));
            Driver.Press(game, 1, Buttons.DPadRight);

            // B goes back without keeping it.
            Driver.Press(game, 1, Buttons.B);
            Driver.RunUntilScreen(game, "EXIT GAME");
            // B throws the change away: SaveData still has music on, and no save file was written.
            Assert.True(SaveData.data.musicOn);
            Assert.False(File.Exists(Driver.SavePath));

            // OK with music turned off stops the menu music at once and saves.
            OpenOptions(game, "MUSIC: ON");
            int mark = Driver.Mark();
            Driver.Press(game, 1, Buttons.A);
            // Up from MUSIC wraps round to OK, so this sequence flips music off and then chooses
            // OK.
            Driver.Press(game, 1, Buttons.DPadUp);
            Driver.Press(game, 1, Buttons.A);
            Driver.RunUntilScreen(game, "EXIT GAME");
            Assert.Contains("sound: stop MenuMusic", Driver.Since(mark));
            // The saving box takes the pad for its few frames.
            Driver.Run(game, 5);
            Assert.False(SaveData.data.musicOn);
            Assert.True(File.Exists(Driver.SavePath));

            // OK with nothing changed saves nothing; music back on starts it.
            File.Delete(Driver.SavePath);
            OpenOptions(game, "MUSIC: OFF");
            // The highlight is on MUSIC, so up reaches OK with nothing changed.
            Driver.Press(game, 1, Buttons.DPadUp);
            Driver.Press(game, 1, Buttons.A);
            Driver.RunUntilScreen(game, "EXIT GAME");
            Assert.False(File.Exists(Driver.SavePath));

            OpenOptions(game, "MUSIC: OFF");
            mark = Driver.Mark();
            // This time A turns music back on, and OK must both play the menu music and save.
            Driver.Press(game, 1, Buttons.A);
            Driver.Press(game, 1, Buttons.DPadUp);
            Driver.Press(game, 1, Buttons.A);
            Driver.RunUntilScreen(game, "EXIT GAME");
            Assert.Contains("sound: play MenuMusic", Driver.Since(mark));
            Assert.True(File.Exists(Driver.SavePath));
        }

        [Fact]
        public void CreditsShowOverFireworksAndBFadesBackToOptions()
        {
            Game1 game = Driver.AtMainMenu();
            OpenOptions(game, "CREDITS");
            // Two steps down from MUSIC reach CREDITS.
            Driver.Press(game, 1, Buttons.DPadDown);
            Driver.Press(game, 1, Buttons.DPadDown);
            Driver.Press(game, 1, Buttons.A);
            Driver.RunUntilScreen(game, "[ BACK ]");
            Assert.StartsWith("Programming ..... | Level Design", Driver.Screen(game));
            // The 384 by 256 fireworks buffer is drawn behind the credits.
            Assert.Contains(game.GraphicsDevice.FrameDraws, d => d.Texture.Width == 384 && d.Texture.Height == 256);

            // Held Back finishes the credits with one fade.
            Driver.Run(game, 120);
            // Back is held for two frames, yet only one FadeInOut component may be added.
            Driver.Press(game, 2, Buttons.Back);
            Assert.Single(game.Components.OfType<Transition.FadeInOut>());
            Driver.RunUntilScreen(game, "MUSIC: ON | SOUND: ON | CREDITS | OK");
        }

        [Fact]
        public void BuyPromptAsksToSignInAndAClosesIt()
        {
            Game1 game = Driver.AtMainMenu();
            // A draw at (800, 620) is expected on the main menu before X opens the buy prompt.
            Assert.Contains(game.GraphicsDevice.FrameDraws, d => d.Position.X == 800 && d.Position.Y == 620);

            Driver.Press(game, 1, Buttons.X);
            // Without a signed-in account, the prompt asks the player to sign in instead of
            // buying.
            Driver.RunUntilScreen(game, "PLEASE SIGN IN WITH A LIVE ENABLED ACCOUNT TO PURCHASE.");
            Driver.Run(game, 30);
            Driver.Press(game, 1, Buttons.A);
            Driver.Run(game, 30);
            Assert.Equal("LEVEL: 1 | PLAY LEVEL | OPTIONS | EXIT GAME", Driver.Screen(game));
            // Closing the prompt leaves the game in trial mode.
            Assert.True(Guide.IsTrialMode);

            // A box finished from outside takes its buttons with it.
            GameMessageBox box = new GameMessageBox(game, "Level Complete!", true, true);
            game.Components.Add(box);
            Driver.Run(game, 30);
            PulseButton[] buttons = { Driver.Field<PulseButton>(box, "button"), Driver.Field<PulseButton>(box, "buyNowButton") };
            Assert.All(buttons, b => Assert.Contains(b, game.Components));
            // Ending the box from outside must remove both buttons within 30 frames.
            box.FinishDisplaying();
            Driver.Run(game, 30);
            Assert.All(buttons, b => Assert.DoesNotContain(b, game.Components));
        }

        [Fact]
        public void ExitGameEndsTheProgramWithStatusZero()
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "PebbleDash2.dll")
            {
                WorkingDirectory = System.AppContext.BaseDirectory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            // HOME points at Driver.Home, so the child process uses the test's own location for
            // its files.
            start.Environment["HOME"] = Driver.Home;
            using (Process program = Process.Start(start))
            {
                // The script takes the program from the title to the main menu, down twice from
                // PLAY LEVEL to EXIT GAME, and presses A.
                program.StandardInput.Write("450\nA\n240\nDPadDown\n\nDPadDown\n\nA\n");
                // Closing standard input ends the script.
                program.StandardInput.Close();
                string output = program.StandardOutput.ReadToEnd();
                // Waits up to 60 seconds for the program to end; the assertion fails if it has not
                // exited by then.
                Assert.True(program.WaitForExit(60000));
                Assert.Equal(0, program.ExitCode);
                Assert.Contains("screen: LEVEL: 1 | PLAY LEVEL | OPTIONS | EXIT GAME", output);
            }
        }
    }
}
