/*
 * Checks how Enemy picks and makes moves on small hand-drawn mazes. Grid turns rows of '#' and ' '
 * into a byte grid indexed [x, y]. Step pairs one MoveEnemy call with one Update given 200 ms, so
 * a test can walk an enemy tile by tile and then compare its X, Y, Direction or DestX. The list
 * given to MoveEnemy holds the moving enemy itself.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Xunit;

namespace PebbleDash2.Tests
{
    /// <summary>
    /// Enemy moves on a grid where '#' is wall and ' ' open floor.
    /// </summary>
    public class EnemyTests
    {
        private static byte[,] Grid(params string[] rows)
        {
            // Width comes from the first row and height from the row count. A row longer than the
            // first throws IndexOutOfRangeException, and cells past the end of a shorter row keep
            // the byte value 0.
            byte[,] level = new byte[rows[0].Length, rows.Length];
            for (int y = 0; y < rows.Length; y++)
                for (int x = 0; x < rows[y].Length; x++)
                    level[x, y] = rows[y][x] == '#' ? (byte)TileType.Wall : (byte)TileType.Space;
            return level;
        }

        /// <summary>
        /// One level tick: choose a move, then slide the whole tile.
        /// </summary>
        private static bool Step(Enemy enemy, byte[,] level, List<Enemy> enemies, int playerX, int playerY)
        {
            bool moved = enemy.MoveEnemy(level, enemies, playerX, playerY);
            enemy.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(200)));
            return moved;
        }

        [Fact]
        public void ATunnelFollowerKeepsItsDirectionAndTurnsAtAWall()
        {
            // Open floor is (1,1) to (3,1) plus (3,2) under its right end. Two moves right reach
            // the wall at x = 4, so the third call only turns the enemy down and the fourth moves
            // it.
            byte[,] level = Grid("######", "#   ##", "### ##", "######");
            Enemy enemy = new Enemy(Enemy.Type.FollowTunnels, 1, 1, EnemyDirection.Right);
            List<Enemy> enemies = new List<Enemy> { enemy };

            Assert.True(Step(enemy, level, enemies, 0, 0));
            Assert.True(Step(enemy, level, enemies, 0, 0));
            Assert.Equal((3, 1), (enemy.X, enemy.Y));
            Assert.False(Step(enemy, level, enemies, 0, 0));
            Assert.Equal(EnemyDirection.Down, enemy.Direction);
            Assert.True(Step(enemy, level, enemies, 0, 0));
            Assert.Equal((3, 2), (enemy.X, enemy.Y));
        }

        [Fact]
        public void AFarPlayerFollowerStepsStraightAlongTheLongerAxis()
        {
            // The room is 24 by 5, with open floor from x = 1 to 22 and y = 1 to 3. From (1,1),
            // the player at (22,3) is 21 tiles across and 2 down, so the first step goes right, to
            // x = 2.
            byte[,] level = Grid(new string('#', 24), "#" + new string(' ', 22) + "#", "#" + new string(' ', 22) + "#",
                "#" + new string(' ', 22) + "#", new string('#', 24));
            Enemy enemy = new Enemy(Enemy.Type.FollowPlayer, 1, 1, EnemyDirection.Up);

            Assert.True(enemy.MoveEnemy(level, new List<Enemy> { enemy }, 22, 3));
            Assert.Equal(EnemyDirection.Right, enemy.Direction);
            Assert.Equal(2, enemy.DestX);
        }

        [Fact]
        public void ANearPlayerFollowerFindsItsWayRoundAWall()
        {
            byte[,] level = Grid("#######", "#  #  #", "#  #  #", "#     #", "#######");
            Enemy enemy = new Enemy(Enemy.Type.FollowPlayer, 1, 1, EnemyDirection.Right);
            List<Enemy> enemies = new List<Enemy> { enemy };

            // The way round the wall at x = 3 takes 8 moves: 4 from (1,1) down and across to the
            // gap at (3,3), then 4 up and right to (5,1).
            for (int i = 0; i < 8; i++)
            {
                Assert.True(Step(enemy, level, enemies, 5, 1));
                Assert.Equal((byte)TileType.Space, level[enemy.X, enemy.Y]);
            }
            Assert.Equal((5, 1), (enemy.X, enemy.Y));

            // The nearer way is a dead end; the search still finds the long way round.
            level = Grid("########", "#   #  #", "# ###  #", "#      #", "########");
            enemy = new Enemy(Enemy.Type.FollowPlayer, 1, 1, EnemyDirection.Right);
            enemies = new List<Enemy> { enemy };
            // Going down column 1, along row 3 to x = 5 and back up takes 2 + 4 + 2 = 8 moves.
            for (int i = 0; i < 8; i++)
                Assert.True(Step(enemy, level, enemies, 5, 1));
            Assert.Equal((5, 1), (enemy.X, enemy.Y));
        }

        [Fact]
        public void AnEnemyNeverMovesIntoAnotherEnemysCell()
        {
            byte[,] level = Grid("######", "#    #", "######");
            Enemy first = new Enemy(Enemy.Type.FollowTunnels, 1, 1, EnemyDirection.Right);
            Enemy second = new Enemy(Enemy.Type.FollowTunnels, 2, 1, EnemyDirection.Right);
            List<Enemy> enemies = new List<Enemy> { first, second };

            // first faces second at (2,1), so it does not move; second has (3,1) free ahead and
            // sets off towards x = 3.
            Assert.False(first.MoveEnemy(level, enemies, 0, 0));
            Assert.True(second.MoveEnemy(level, enemies, 0, 0));
            Assert.Equal(3, second.DestX);
        }
    }
}
