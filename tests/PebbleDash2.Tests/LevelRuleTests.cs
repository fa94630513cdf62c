/*
 * Checks the level rules by loading shipped levels through Driver, moving the player with pad
 * input, and reading the tile grid, player and enemy fields afterwards. Non-public members are
 * reached by reflection: Call invokes a private instance method by name, and IsDark reads the
 * isDarkLevel field of the level's info object. Tile casts each grid byte to TileType, so the
 * assertions compare kinds of tile. The trial test switches Guide.IsTrialMode off for its last
 * part and sets it back to true at the end.
 */
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace PebbleDash2.Tests
{
    /// <summary>
    /// The rules the levels rest on: loading, moving onto each tile, pushing and crushing,
    /// explosions and the trial limit.
    /// </summary>
    public class LevelRuleTests
    {
        private static object Call(object owner, string method, params object[] args)
        {
            // A missing or public method name makes GetMethod return null, and the Invoke call
            // then throws NullReferenceException.
            return owner.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, args);
        }

        private static TileType Tile(Game1 game, int x, int y)
        {
            // The grid is indexed [x, y].
            return (TileType)Driver.Level(game).GetLevel()[x, y];
        }

        private static bool IsDark(Level level)
        {
            object info = Driver.Field<object>(level, "info");
            return (bool)info.GetType().GetField("isDarkLevel").GetValue(info);
        }

        [Fact]
        public void LoadLevelReadsTheHeaderEnemiesAndTilesHidingExitsAsWalls()
        {
            Game1 game = Driver.InLevel(4);
            Level level = Driver.Level(game);
            Assert.Equal((1, 1), (level.Player.X, level.Player.Y));
            // The screen text is the count of gems still to collect; the later walks show it
            // falling.
            Assert.Equal("4", Driver.Screen(game));
            // Level 4's grid is 22 cells wide and 13 high.
            Assert.Equal(22, level.GetLevel().GetLength(0));
            Assert.Equal(13, level.GetLevel().GetLength(1));
            // The cell at (20, 11) reads as Wall when loaded, the form the test name gives an exit
            // that has not yet opened.
            Assert.Equal(TileType.Wall, Tile(game, 20, 11));
            Assert.Equal(TileType.Dirt, Tile(game, 2, 1));
            Assert.Equal(TileType.Boulder, Tile(game, 3, 4));
            List<Enemy> enemies = Driver.Field<List<Enemy>>(level, "enemies");
            Assert.Equal(Enemy.Type.FollowPlayer, enemies[0].type);
            Assert.Equal((9, 1, EnemyDirection.Left), (enemies[0].X, enemies[0].Y, enemies[0].Direction));
            Assert.Equal(Enemy.Type.FollowTunnels, enemies[1].type);
            Assert.False(IsDark(level));
            // A level that is not dark has a wall at the corner, while dark level 6 has Space
            // there.
            Assert.Equal(TileType.Wall, Tile(game, 0, 0));

            game = Driver.InLevel(6);
            Assert.True(IsDark(Driver.Level(game)));
            Assert.Equal(TileType.Space, Tile(game, 0, 0));

            // With no gems to collect, the exit is open from the start.
            int mark = Driver.Mark();
            // Level 7 holds no gems, so the exit at (4, 1) is already open and its sound plays
            // during loading.
            game = Driver.InLevel(7);
            Assert.Equal(TileType.Exit, Tile(game, 4, 1));
            Assert.Contains("sound: play exitOpen", Driver.Since(mark));
        }

        [Fact]
        public void MovingOntoEachKindOfTile()
        {
            Game1 game = Driver.InLevel(3);
            Player player = Driver.Level(game).Player;

            // Up from the start at (1, 1) is blocked, so Y stays 1.
            Driver.Walk(game, Buttons.DPadUp, 1);
            Assert.Equal(1, player.Y);

            // Stepping down into dirt clears it to Space.
            Driver.Walk(game, Buttons.DPadDown, 1);
            Assert.Equal((1, 2), (player.X, player.Y));
            Assert.Equal(TileType.Space, Tile(game, 1, 2));
            Driver.Walk(game, Buttons.DPadRight, 4);
            Driver.Walk(game, Buttons.DPadUp, 1);
            Assert.Equal((5, 1), (player.X, player.Y));

            // A door without a key stays shut.
            Driver.Walk(game, Buttons.DPadRight, 1);
            Assert.Equal(5, player.X);
            Assert.Equal(TileType.Door, Tile(game, 6, 1));

            int mark = Driver.Mark();
            // Two steps left pick up the key at (3, 1) and clear its cell.
            Driver.Walk(game, Buttons.DPadLeft, 2);
            Assert.Equal(1u, player.Keys);
            Assert.Equal(TileType.Space, Tile(game, 3, 1));
            Assert.Contains("sound: play collectKey", Driver.Since(mark));

            // Walking back right through the door uses the key and leaves an UnlockedDoor.
            Driver.Walk(game, Buttons.DPadRight, 3);
            Assert.Equal(6, player.X);
            Assert.Equal(0u, player.Keys);
            Assert.Equal(TileType.UnlockedDoor, Tile(game, 6, 1));
            Assert.Contains("sound: play doorOpen", Driver.Since(mark));

            Driver.Walk(game, Buttons.DPadRight, 3);
            Assert.Equal(1, player.GemsCollected);
            // One gem collected leaves 2 to go.
            Assert.Equal("2", Driver.Screen(game));
        }

        [Fact]
        public void ABoulderIsPushedOnlyIntoAnEmptyCellAndOneFallingOnThePlayerKillsHim()
        {
            Game1 game = Driver.InLevel(2);
            Player player = Driver.Level(game).Player;
            float rumble = 0;
            // The peak of the left motor over the first 40 frames must pass 0.5 while things fall
            // after the load.
            for (int i = 0; i < 40; i++)
            {
                game.Tick();
                rumble = System.Math.Max(rumble, GamePad.LeftMotor);
            }
            Assert.True(rumble > 0.5f, rumble.ToString());

            // The first push moves the boulder; then the player follows it, and it stops at dirt.
            Driver.Press(game, 60, Buttons.DPadRight);
            Assert.Equal(TileType.Boulder, Tile(game, 5, 4));
            Assert.Equal(TileType.Dirt, Tile(game, 6, 4));
            Assert.Equal(4, player.X);

            Driver.Walk(game, Buttons.DPadLeft, 1);
            Driver.Walk(game, Buttons.DPadUp, 1);
            Assert.True(player.IsAlive);
            int mark = Driver.Mark();
            // Stepping down out from under the boulder's column lets it fall on the player within
            // 30 frames.
            Driver.Walk(game, Buttons.DPadDown, 1);
            Driver.Run(game, 30);
            Assert.False(player.IsAlive);
            Assert.Contains("sound: play explosion", Driver.Since(mark));
            // The explosion where the player died leaves gems, two of which are checked.
            Assert.Equal(TileType.Gem, Tile(game, 3, 4));
            Assert.Equal(TileType.Gem, Tile(game, 2, 5));
        }

        [Fact]
        public void AnExplosionTurnsUpToItsCountOfCellsIntoGemsSkippingWalls()
        {
            Game1 game = Driver.InLevel(1);
            Level level = Driver.Level(game);

            // A count of 9 centred on (10, 6) turns the 3 by 3 block from x 9 to 11 and y 5 to 7
            // into gems.
            Call(level, "AddExplosion", 10, 6, 9);
            for (int x = 9; x <= 11; x++)
                for (int y = 5; y <= 7; y++)
                    Assert.Equal(TileType.Gem, Tile(game, x, y));

            // A count of 1 turns only the centre cell into a gem; the neighbours stay dirt.
            Call(level, "AddExplosion", 5, 9, 1);
            Assert.Equal(TileType.Gem, Tile(game, 5, 9));
            Assert.Equal(TileType.Dirt, Tile(game, 4, 9));
            Assert.Equal(TileType.Dirt, Tile(game, 5, 10));

            // At (2, 11), next to the border, the walls at (2, 12) and (0, 11) survive while open
            // neighbours become gems. The player, far away, lives.
            Call(level, "AddExplosion", 2, 11, 9);
            Assert.Equal(TileType.Gem, Tile(game, 1, 10));
            Assert.Equal(TileType.Gem, Tile(game, 3, 11));
            Assert.Equal(TileType.Wall, Tile(game, 2, 12));
            Assert.Equal(TileType.Wall, Tile(game, 0, 11));
            Assert.True(level.Player.IsAlive);
        }

        [Fact]
        public void TrialModeHoldsStartGameAndNextLevelBackAtLevelEight()
        {
            Game1 game = Driver.AtMainMenu();
            // In trial mode StartGame(8) returns false, loads no level and shows a message box.
            Assert.False((bool)Call(game, "StartGame", 8u));
            Assert.Null(Driver.Level(game));
            Assert.Contains(game.Components, c => c is GameMessageBox);

            game = Driver.InLevel(1);
            // The current level is forced to 11. NextLevel then stops at 8, keeps the same Level
            // object and saves 8 as unlocked.
            typeof(Game1).GetField("curLevelNum", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(game, 11u);
            Level before = Driver.Level(game);
            Call(game, "NextLevel");
            Assert.Equal(8u, Driver.Field<uint>(game, "curLevelNum"));
            Assert.Same(before, Driver.Level(game));
            Assert.Equal(8u, SaveData.data.unlockedLevel);

            game = Driver.AtMainMenu();
            // With the full game, level 8 starts.
            Guide.IsTrialMode = false;
            Assert.True((bool)Call(game, "StartGame", 8u));
            Assert.NotNull(Driver.Level(game));
            Guide.IsTrialMode = true;
        }
    }
}
