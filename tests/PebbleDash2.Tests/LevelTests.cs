/*
 * Plays whole levels from the shipped level files through Game1, driving the pad with Driver and
 * checking the screen text, the sound log, the tile grid and the components each stage leaves. The
 * tests cover finishing a level and saving the unlock, falling and crushing right after load, a
 * deadly enemy and the death menu, pausing, dark-level lighting and the camera, and the ends of
 * the trial and of the full game. Tile returns the raw byte, so the checks compare it against a
 * TileType cast to byte.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace PebbleDash2.Tests
{
    /// <summary>
    /// The in-level jobs, played through Game1 on the shipped level files.
    /// </summary>
    public class LevelTests
    {
        private static byte Tile(Game1 game, int x, int y)
        {
            return Driver.Level(game).GetLevel()[x, y];
        }

        [Fact]
        public void LevelOneIsDugThroughCompletedAndUnlocksLevelTwo()
        {
            Game1 game = Driver.InLevel(1);
            // Level 1 starts with three gems to collect.
            Assert.Equal("3", Driver.Screen(game));
            int mark = Driver.Mark();

            // Fifteen steps right dig the dirt, collect all three gems and open the exit at (20,
            // 1). Opening the exit also adds a ShowExit component.
            Driver.Walk(game, Buttons.DPadRight, 15);
            string played = Driver.Since(mark);
            Assert.Contains("sound: play clearDirt", played);
            Assert.Contains("sound: play pickup", played);
            Assert.Contains("sound: play exitOpen", played);
            Assert.Equal("0", Driver.Screen(game));
            Assert.Equal((byte)TileType.Exit, Tile(game, 20, 1));
            Assert.Contains(game.Components, c => c is ShowExit);

            mark = Driver.Mark();
            // Four more steps reach the exit. Twenty frames later the completion box and fireworks
            // are up.
            Driver.Walk(game, Buttons.DPadRight, 4);
            Driver.Run(game, 20);
            Assert.Contains("sound: play Congrats", Driver.Since(mark));
            Assert.Contains("LEVEL COMPLETE!", Driver.Screen(game));
            Assert.NotNull(Driver.Level(game).FireWorks);

            // A confirms the box, and 120 frames later level 2 is current. The first byte of the
            // save file then holds 2.
            Driver.Press(game, 1, Buttons.A);
            Driver.Run(game, 120);
            Assert.Equal(2u, Driver.Field<uint>(game, "curLevelNum"));
            Assert.Equal(2, File.ReadAllBytes(Driver.SavePath)[0]);

            Driver.Press(game, 1, Buttons.Start);
            // Start opens the pause menu. Up from CONTINUE wraps round to EXIT, which leads to the
            // main menu with level 2 picked.
            Driver.Press(game, 1, Buttons.DPadUp);
            Driver.Press(game, 1, Buttons.A);
            Driver.RunUntilScreen(game, "EXIT GAME");
            Assert.StartsWith("LEVEL: 2 |", Driver.Screen(game));
        }

        [Fact]
        public void BouldersAndGemsFallRollLandAndCrushATunnelFollowerIntoNineGems()
        {
            int mark = Driver.Mark();
            Game1 game = Driver.InLevel(2);
            // Runs 60 frames with no input while level 2's boulders and gems settle.
            Driver.Run(game, 60);

            string played = Driver.Since(mark);
            foreach (string sound in new[] { "fall", "land", "landGem", "Crush", "explosion" })
                Assert.Contains("sound: play " + sound + "\n", played);
            Assert.Equal((byte)TileType.Boulder, Tile(game, 10, 2));
            Assert.Equal((byte)TileType.Gem, Tile(game, 15, 2));
            // The upper boulder of the stack rolled off to the left and fell.
            Assert.Equal((byte)TileType.Boulder, Tile(game, 6, 9));
            Assert.Equal((byte)TileType.Space, Tile(game, 7, 8));
            // The crushed tunnel follower left a 3 by 3 block of gems around (18, 3), and the
            // enemy list is empty.
            for (int x = 17; x <= 19; x++)
                for (int y = 2; y <= 4; y++)
                    Assert.Equal((byte)TileType.Gem, Tile(game, x, y));
            Assert.Empty(Driver.Field<List<Enemy>>(Driver.Level(game), "enemies"));
        }

        [Fact]
        public void AFollowerLetOutOfItsChamberClosesInAndKillsThePlayer()
        {
            Game1 game = Driver.InLevel(4);
            Player player = Driver.Level(game).Player;
            // Six steps right let the follower out of its chamber. It needs up to 120 frames to
            // reach the player.
            Driver.Walk(game, Buttons.DPadRight, 6);
            Assert.True(player.IsAlive);
            Driver.Run(game, 120);
            Assert.False(player.IsAlive);
            // Two more frames bring up the death menu.
            Driver.Run(game, 2);
            Assert.Contains("RESTART | EXIT", Driver.Screen(game));
        }

        [Fact]
        public void DeathMenuRestartsTheLevelOrExitsToTheMainMenu()
        {
            Game1 game = Driver.InLevel(4);
            Level first = Driver.Level(game);
            Driver.Walk(game, Buttons.DPadRight, 6);
            Driver.Run(game, 120);
            // A on RESTART builds a new Level, with a live player back at X 1.
            Driver.Press(game, 1, Buttons.A);
            Assert.NotSame(first, Driver.Level(game));
            Assert.True(Driver.Level(game).Player.IsAlive);
            Assert.Equal(1, Driver.Level(game).Player.X);

            Driver.Walk(game, Buttons.DPadRight, 6);
            Driver.Run(game, 120);
            // Down from RESTART reaches EXIT, which returns to the main menu and clears the level.
            Driver.Press(game, 1, Buttons.DPadDown);
            Driver.Press(game, 1, Buttons.A);
            Driver.RunUntilScreen(game, "EXIT GAME");
            Assert.Null(Driver.Level(game));
        }

        [Fact]
        public void StartPausesEverythingAndThePauseMenuContinuesRestartsOrExits()
        {
            Game1 game = Driver.InLevel(4);
            Player player = Driver.Level(game).Player;
            List<Enemy> enemies = Driver.Field<List<Enemy>>(Driver.Level(game), "enemies");
            // No pause while the fade into the level runs.
            Driver.Run(game, 110);
            Driver.Press(game, 1, Buttons.Start);
            // The pause screen shows the level number ahead of its three items.
            Assert.Equal("4 | CONTINUE | RESTART | EXIT", Driver.Screen(game));
            Assert.True(game.IsPaused());
            // A draw at (850, 600) is expected while paused.
            Assert.Contains(game.GraphicsDevice.FrameDraws, d => d.Position.X == 850 && d.Position.Y == 600);

            // Frozen: the tunnel follower and the player stay put.
            int enemyX = enemies[1].X, enemyY = enemies[1].Y;
            // Right held for 60 paused frames moves neither the player nor the second enemy.
            Driver.Press(game, 60, Buttons.DPadRight);
            Assert.Equal((enemyX, enemyY), (enemies[1].X, enemies[1].Y));
            Assert.Equal(1, player.X);

            // A on CONTINUE resumes play, after which both the player and the enemy move.
            Driver.Press(game, 1, Buttons.A);
            Assert.False(game.IsPaused());
            Driver.Walk(game, Buttons.DPadDown, 1);
            Assert.Equal(2, player.Y);
            Assert.NotEqual((enemyX, enemyY), (enemies[1].X, enemies[1].Y));

            Level before = Driver.Level(game);
            Driver.Press(game, 1, Buttons.Start);
            // RESTART is one step below CONTINUE and gives a new Level object.
            Driver.Press(game, 1, Buttons.DPadDown);
            Driver.Press(game, 1, Buttons.A);
            Assert.NotSame(before, Driver.Level(game));

            // Waits out the new level's fade before pausing again. Up from CONTINUE wraps round to
            // EXIT.
            Driver.Run(game, 110);
            Driver.Press(game, 1, Buttons.Start);
            Driver.Press(game, 1, Buttons.DPadUp);
            Driver.Press(game, 1, Buttons.A);
            Driver.RunUntilScreen(game, "EXIT GAME");
        }

        [Fact]
        public void DarkLevelsUseTheDarkerLightAndTheCameraFollowsAndPans()
        {
            Game1 game = Driver.InLevel(6);
            Level level = Driver.Level(game);
            // The dark level's light texture is 512 wide. Reloading level 1 into the same Level
            // swaps in a 1024-wide one.
            Assert.Equal(512, Driver.Field<Texture2D>(level.CavernLight, "texLight").Width);
            Assert.Equal(0, Tile(game, 0, 0));
            // The light multiplies the scene.
            Assert.Equal(Blend.Zero, game.GraphicsDevice.RenderState.DestinationBlend);
            level.LoadLevel(1);
            Assert.Equal(1024, Driver.Field<Texture2D>(level.CavernLight, "texLight").Width);

            // Passing false gives a full-game run, so level 8 can load.
            game = Driver.InLevel(8, false);
            Camera camera = Driver.Field<Camera>(game, "camera");
            Driver.Run(game, 300);
            int settled = camera.GetX();
            // Twenty frames of right stick must pan the camera more than 50 pixels past where it
            // had settled.
            Driver.Press(game, 20, Buttons.RightThumbstickRight);
            Driver.Run(game, 40);
            Assert.True(camera.GetX() > settled + 50, settled + " " + camera.GetX());

            // After 20 steps down and time to catch up, the camera has followed below y 800.
            Driver.Walk(game, Buttons.DPadDown, 20);
            Driver.Run(game, 300);
            Assert.True(camera.GetY() > 800, camera.GetY().ToString());
        }

        [Fact]
        public void TrialModeShowsTheBuyPromptInsteadOfLevelEight()
        {
            Game1 game = Driver.InLevel(7);
            // Three steps right finish level 7. Confirming the box then shows the buy prompt in
            // place of level 8.
            Driver.Walk(game, Buttons.DPadRight, 3);
            Driver.Run(game, 30);
            Driver.Press(game, 1, Buttons.A);
            Driver.Run(game, 30);
            Assert.Contains("NO MORE LEVELS ARE AVAILABLE IN THE TRIAL VERSION.", Driver.Screen(game));
            Assert.Contains("PRESS       TO UNLOCK ALL LEVELS!", Driver.Screen(game));

            // A closes the prompt and returns to the main menu, still in trial mode.
            Driver.Press(game, 1, Buttons.A);
            Driver.RunUntilScreen(game, "EXIT GAME");
            Assert.True(Guide.IsTrialMode);
        }

        [Fact]
        public void CompletingLevelThirtyWithTheFullGameCongratulates()
        {
            Game1 game = Driver.InLevel(30, false);
            // Seven steps right finish level 30.
            Driver.Walk(game, Buttons.DPadRight, 7);
            Driver.Run(game, 30);
            Driver.Press(game, 1, Buttons.A);
            Driver.Run(game, 30);
            Assert.Contains("CONGRATULATIONS ON MASTERING ALL THE PEBBLEDASH LEVELS!", Driver.Screen(game));

            Driver.Press(game, 1, Buttons.A);
            Driver.RunUntilScreen(game, "EXIT GAME");
            // Trial mode was switched off by the false passed to InLevel, and is switched back on
            // here.
            Guide.IsTrialMode = true;
        }
    }
}
