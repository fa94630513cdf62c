using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using PebbleDash2;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PebbleDash2.Tests
{
    /// <summary>
    /// Starts Game1 as Program does and steps it frame by frame with a test-set pad One.
    /// </summary>
    static class Driver
    {
        public static readonly string Home = Path.Combine(Path.GetTempPath(), "pebbledash-tests-" + Environment.ProcessId);
        public static string SavePath { get { return Path.Combine(Home, "SavedGames", "PebbleDash", "options.sav"); } }

        static Driver()
        {
            Environment.SetEnvironmentVariable("HOME", Home);
        }

        /// <summary>
        /// A fresh game, as on a new start of the program: no save loaded, trial mode on.
        /// </summary>
        public static Game1 NewGame()
        {
            foreach (string name in new[] { "loaded", "cancelled", "loading" })
                typeof(SaveData).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            typeof(SaveData).GetField("storage", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Game1.CurrentPlayer = PlayerIndex.Four;
            Guide.IsTrialMode = true;
            Hold();
            return new Game1();
        }

        public static void Hold(params Buttons[] buttons)
        {
            GamePad.SetState(PlayerIndex.One, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, buttons));
        }

        public static string Screen(Game game)
        {
            return string.Join(" | ", game.GraphicsDevice.FrameTexts);
        }

        /// <summary>
        /// Holds the buttons for the given number of frames, then lets go.
        /// </summary>
        public static void Press(Game game, int frames, params Buttons[] buttons)
        {
            Hold(buttons);
            for (int i = 0; i < frames; i++)
                game.Tick();
            Hold();
        }

        /// <summary>
        /// Steps frames with nothing held until the screen shows the text.
        /// </summary>
        public static void RunUntilScreen(Game game, string text, int maxFrames = 2000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                game.Tick();
                if (Screen(game).Contains(text))
                    return;
            }
            Assert.Fail("screen never showed \"" + text + "\"; last: " + Screen(game));
        }

        public static void Run(Game game, int frames)
        {
            for (int i = 0; i < frames; i++)
                game.Tick();
        }

        /// <summary>
        /// From the start of the program to the main menu: the title prompt, then A.
        /// </summary>
        public static Game1 AtMainMenu()
        {
            Game1 game = NewGame();
            RunUntilScreen(game, "to start");
            Press(game, 1, Buttons.A);
            RunUntilScreen(game, "EXIT GAME");
            return game;
        }
    }
}
