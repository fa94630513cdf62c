using System;
using System.IO;
using System.Linq;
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

        /// <summary>
        /// What the program printed: the screen and sound lines.
        /// </summary>
        public static readonly StringWriter Output = new StringWriter();

        static Driver()
        {
            Directory.CreateDirectory(Home);
            Environment.SetEnvironmentVariable("HOME", Home);
            Console.SetOut(Output);
        }

        /// <summary>
        /// The output printed since the mark.
        /// </summary>
        public static string Since(int mark)
        {
            return Output.ToString().Substring(mark);
        }

        public static int Mark()
        {
            return Output.ToString().Length;
        }

        /// <summary>
        /// Writes options.sav as SaveData does: unlocked level, music, sound, rumble.
        /// </summary>
        public static void WriteSave(uint unlockedLevel, bool music = true, bool sound = true)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SavePath));
            using (BinaryWriter writer = new BinaryWriter(File.Create(SavePath)))
            {
                writer.Write(unlockedLevel);
                writer.Write(music);
                writer.Write(sound);
                writer.Write(true);
            }
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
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
            if (File.Exists(SavePath))
                File.Delete(SavePath);
            return new Game1();
        }

        public static void Hold(params Buttons[] buttons)
        {
            GamePad.SetState(PlayerIndex.One, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, buttons));
        }

        public static string Screen(Game game)
        {
            return string.Join(" | ", game.GraphicsDevice.FrameTexts.Select(t => t.Text)).Replace('\n', ' ');
        }

        /// <summary>
        /// Holds the buttons for the given number of frames, then lets go for one frame.
        /// </summary>
        public static void Press(Game game, int frames, params Buttons[] buttons)
        {
            Hold(buttons);
            for (int i = 0; i < frames; i++)
                game.Tick();
            Hold();
            game.Tick();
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
        public static Game1 AtMainMenu(uint savedLevel = 0)
        {
            Game1 game = NewGame();
            if (savedLevel > 0)
                WriteSave(savedLevel);
            RunUntilScreen(game, "to start");
            Press(game, 1, Buttons.A);
            RunUntilScreen(game, "EXIT GAME");
            return game;
        }

        /// <summary>
        /// From the start of the program into the saved level, picked on the main menu.
        /// </summary>
        public static Game1 InLevel(uint levelNum, bool trialMode = true)
        {
            Game1 game = AtMainMenu(levelNum);
            Guide.IsTrialMode = trialMode;
            Press(game, 1, Buttons.A);
            Run(game, 3);
            Assert.NotNull(Level(game));
            return game;
        }

        public static Level Level(Game1 game)
        {
            return Field<Level>(game, "level");
        }

        /// <summary>
        /// Holds the direction until the player has set off for the given number of tiles (or is
        /// stopped), then lets go and lets the last step finish.
        /// </summary>
        public static void Walk(Game1 game, Buttons direction, int tiles)
        {
            Player player = Level(game).Player;
            Hold(direction);
            for (int i = tiles * 24 + 24; i > 0 && tiles > 0; i--)
            {
                int x = player.X, y = player.Y;
                game.Tick();
                if (player.X != x || player.Y != y)
                    tiles--;
            }
            Hold();
            Run(game, 14);
        }
    }
}
