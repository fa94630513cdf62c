using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PebbleDash2
{
    /// <summary>
    /// Moves one tile at a time on a byte grid where 0 is open floor; between tiles the sprite
    /// slides by a pixel offset, and a new move is only chosen once that slide has finished.
    /// </summary>
    public class Enemy : Camera.ICameraTarget
    {
        public enum Type
        {
            FollowPlayer,
            FollowTunnels
        }

        /// <summary>
        /// Milliseconds in one 60 Hz frame; Update divides elapsed time by this so speed holds
        /// steady when the frame rate varies.
        /// </summary>
        private const double OneFrame = 16.0;
        public const float TilesPerSecond = 5.0f;

        /// <summary>
        /// 320 pixels per second, or 5.33 pixels per 60 Hz frame, so a 64-pixel tile takes about 12
        /// frames (0.2 s), matching TilesPerSecond of 5.
        /// </summary>
        private const float HeightMovementPerSecond = 16f * 20f;
        private const float WidthMovementPerSecond = 16f * 20f;
        private const float HeightMovementPerFrame = HeightMovementPerSecond / 60f;
        private const float WidthMovementPerFrame = WidthMovementPerSecond / 60f;

        /// <summary>
        /// Grid distance, straight line, beyond which the chaser just steps toward the player and
        /// skips the A* search.
        /// </summary>
        private const float DistanceBeforeAStarCheck = 14;

        private int x, y;
        private int destX, destY;
        private float xOffset, yOffset;
        private EnemyDirection dir;

        public int DestX
        {
            get { return destX; }
        }
        public int DestY
        {
            get { return destY; }
        }
        public int X
        {
            get { return x; }
        }
        public int Y
        {
            get { return y; }
        }
        /// <summary>
        /// The modulo keeps the value within (-64, 64), though Update already resets the offset to
        /// 0 once it reaches a full tile.
        /// </summary>
        public int XOffset
        {
            get { return (int)(xOffset % Level.TileSize); }
        }
        public int YOffset
        {
            get { return (int)(yOffset % Level.TileSize); }
        }
        public EnemyDirection Direction
        {
            get { return dir; }
        }

        private float nextFrameDue;
        private int frame;

        public int Frame
        {
            get { return frame; }
        }

        private bool isMoving;
        public readonly Type type;
        public readonly int SpriteSheet;

        // used by path finding enemies to hold their current destination
        private Stack<EnemyDirection> waypoints;
        /// <summary>
        /// A* search node; parent is an index into lstNodes, with -1 marking the start node, and
        /// moveCost 0 means no cost has been given yet.
        /// </summary>
        private class Location
        {
            public int x, y;
            public int parent;
            public int moveCost;
            public int heuristicCost;
            public bool isClosed;

            public Location(int tileX, int tileY, int parentIndex)
            {
                x = tileX;
                y = tileY;
                parent = parentIndex;
            }
        }
        private List<Location> lstNodes;
        
        /// <summary>
        /// Only FollowPlayer enemies get the waypoint stack and node list, so the path finding
        /// methods must never run for a FollowTunnels enemy.
        /// </summary>
        public Enemy(Type itsType, short startX, short startY, EnemyDirection startDir)
        {
            type = itsType;
            x = destX = startX;
            y = destY = startY;
            dir = startDir;
            frame = 1;
            isMoving = false;

            switch (type)
            {
                case Type.FollowPlayer:
                    SpriteSheet = 0;
                    waypoints = new Stack<EnemyDirection>();
                    lstNodes = new List<Location>();
                break;

                case Type.FollowTunnels:
                    SpriteSheet = 1;
                break;
            }
        }

        /// <summary>
        /// Returns false while a tile-to-tile slide is still going on, so a caller may call this
        /// every frame without breaking into a move.
        /// </summary>
        public bool MoveEnemy(byte[,] level, List<Enemy> enemies, int playerX, int playerY)
        {
            if (isMoving)
            {
                return false;
            }

            switch (type)
            {
                case Type.FollowPlayer:
                    return MoveEnemyFollowPlayer(level, new Location(playerX, playerY, -1), enemies);
                case Type.FollowTunnels:
                    return MoveEnemyFollowTunnels(level, enemies);
            }

            return false;
        }

        /// <summary>
        /// Moves an enemy in a particular direction.
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="level"></param>
        /// <param name="enemies"></param>
        /// <returns>False if the enemy is unable to move in that direction, otherwise true</returns>
        private bool MoveEnemy(EnemyDirection direction, byte[,] level, List<Enemy> enemies)
        {
            switch (direction)
            {
                case EnemyDirection.Up:
                    if (CanMoveTo(x, y - 1, level, enemies))
                    {
                        destY = y - 1;
                        return true;
                    }
                    break;
                case EnemyDirection.Down:
                    if (CanMoveTo(x, y + 1, level, enemies))
                    {
                        destY = y + 1;
                        return true;
                    }
                    break;
                case EnemyDirection.Left:
                    if (CanMoveTo(x - 1, y, level, enemies))
                    {
                        destX = x - 1;
                        return true;
                    }
                    break;
                case EnemyDirection.Right:
                    if (CanMoveTo(x + 1, y, level, enemies))
                    {
                        destX = x + 1;
                        return true;
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// Determines whether an enemy is able to move to a particular location.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="enemies"></param>
        /// <returns>False if a wall or another enemy is in the way, otherwise true</returns>
        private bool CanMoveTo(int x, int y, byte[,] level, List<Enemy> enemies)
        {
            if (level[x, y] != 0)
            {
                return false;
            }
            for (int i = 0; i != enemies.Count; ++i)
            {
                // Blocks both the tile another enemy is on and the tile it is heading for, so two
                // enemies can never claim the same destination.
                if (this != enemies[i])
                {
                    if (
                        (x == enemies[i].X && y == enemies[i].Y) ||
                        (x == enemies[i].destX && y == enemies[i].destY))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// If an enemy is moving in a tunnel, rotate direction 90 degrees so they can follow the tunnel.
        /// </summary>
        /// <param name="level"></param>
        private void RotateDirection(byte[,] level)
        {
            // Turns 90 degrees toward an open side tile and falls back to the other side without
            // checking it; a dead end gets fixed over the next calls as each failed move rotates
            // again.
            switch (dir)
            {
                case EnemyDirection.Up:
                    if (level[x - 1, y] == 0)
                    {
                        dir = EnemyDirection.Left;
                    }
                    else
                    {
                        dir = EnemyDirection.Right;
                    }
                break;
                case EnemyDirection.Down:
                    if (level[x + 1, y] == 0)
                    {
                        dir = EnemyDirection.Right;
                    }
                    else
                    {
                        dir = EnemyDirection.Left;
                    }
                break;
                case EnemyDirection.Left:
                    if (level[x, y + 1] == 0)
                    {
                        dir = EnemyDirection.Down;
                    }
                    else
                    {
                        dir = EnemyDirection.Up;
                    }
                break;
                case EnemyDirection.Right:
                    if (level[x, y - 1] == 0)
                    {
                        dir = EnemyDirection.Up;
                    }
                    else
                    {
                        dir = EnemyDirection.Down;
                    }
                break;
            }
        }

        /// <summary>
        /// Moves an enemy towards the player.
        /// </summary>
        /// <param name="level"></param>
        /// <param name="playerLocation"></param>
        /// <param name="enemies"></param>
        /// <returns>False if the enemy cannot get to the player, or the player does not exist and the move is cancelled</returns>
        private bool MoveEnemyFollowPlayer(byte[,] level, Location playerLocation, List<Enemy> enemies)
        {
            // Determine if there are already movements left
            if (waypoints.Count > 0)
            {
                // If the popped step is blocked, isMoving stays false and the rest of the route is
                // dropped, so the next call finds a new one from where the enemy stands.
                dir = waypoints.Pop();
                isMoving = MoveEnemy(dir, level, enemies);
                if (!isMoving)
                {
                    waypoints.Clear();
                }
                return isMoving;
            }

            // If the player is far away, make the move simple
            Vector2 diff = new Vector2(x - playerLocation.x, y - playerLocation.y);
            if (diff.Length() > DistanceBeforeAStarCheck)
            {
                dir = MoveEnemySimple(diff);
                isMoving = MoveEnemy(dir, level, enemies);
                return isMoving;
            }

            /////////////////////////////////////
            // If they are close sets off to find the quickest route
            /////////////////////////////////////

            lstNodes.Clear();

            // add starting location to openList
            Location start = new Location(x, y, -1);
            AddUniqueLocation(start);

            // find possible movements and add them to the open list
            AddToOpenList(0, level);
            // The start node gets closed only after its neighbours go into the list, so the first
            // FindNextMovement pass scores just those neighbours.
            start.isClosed = true;

            // find route to destination using a* pathfinding
            if (FindNextMovement(level, start, playerLocation))
            {
                // will move backwards through list to find the first location
                int curX = playerLocation.x,
                    curY = playerLocation.y,
                    x, y;
                // The player tile must be in lstNodes here, because FindNextMovement returns true
                // only after closing a node with those coordinates.
                Location curPos = lstNodes.Find(delegate (Location t) { return t.x == curX && t.y == curY; });
                // Walks parent links from the player back to the start, pushing each step, so the
                // first move toward the player sits on top of the stack.
                while (curPos.parent != -1)
                {
                    // push subsequent locations to the waypoint stack
                    curPos = lstNodes[curPos.parent];
                    x = curPos.x;
                    y = curPos.y;

                    // Directions are worked out from parent to child: if the child x is below the
                    // parent x, reaching it means going Left.
                    if (curX < x)
                    {
                        waypoints.Push(EnemyDirection.Left);
                    }
                    else if (curX > x)
                    {
                        waypoints.Push(EnemyDirection.Right);
                    }
                    else if (curY < y)
                    {
                        waypoints.Push(EnemyDirection.Up);
                    }
                    else if (curY > y)
                    {
                        waypoints.Push(EnemyDirection.Down);
                    }

                    curX = x;
                    curY = y;
                }

                // remove the first movement on the stack and set the direction to that
                if (waypoints.Count > 0)
                {
                    dir = waypoints.Pop();
                }
                else
                {
                    dir = EnemyDirection.None;
                }
            }

            // If no route is found, dir keeps its last value and the enemy tries that direction
            // again.
            isMoving = MoveEnemy(dir, level, enemies);
            return isMoving;
        }

        /// <summary>
        /// Finds the closest direction to the player by checking the larger difference in x and y.
        /// </summary>
        /// <param name="diff"></param>
        /// <returns>EnemyDirection</returns>
        private EnemyDirection MoveEnemySimple(Vector2 diff)
        {
            // diff is enemy minus player, so a positive X means the player is to the left; on a
            // tie the vertical axis wins.
            if (Math.Abs(diff.X) > Math.Abs(diff.Y))
            {
                if (diff.X > 0)
                {
                    return EnemyDirection.Left;
                }
                else
                {
                    return EnemyDirection.Right;
                }
            }
            else
            {
                if (diff.Y > 0)
                {
                    return EnemyDirection.Up;
                }
                else
                {
                    return EnemyDirection.Down;
                }
            }
        }

        /// <summary>
        /// Adds places to move to an a list. Those places are tested for walls and added if there are none.
        /// </summary>
        /// <param name="parent"></param>
        private void AddToOpenList(int parent, byte[,] level)
        {
            int pX, pY;
            pX = lstNodes[parent].x;
            pY = lstNodes[parent].y;

            // Westwards
            if (level[pX - 1, pY] == 0)
            {
                AddUniqueLocation(new Location(pX - 1, pY, parent));
            }
            // Eastwards
            if (level[pX + 1, pY] == 0)
            {
                AddUniqueLocation(new Location(pX + 1, pY, parent));
            }
            // Northwards
            if (level[pX, pY - 1] == 0)
            {
                AddUniqueLocation(new Location(pX, pY - 1, parent));
            }
            // Southwards
            if (level[pX, pY + 1] == 0)
            {
                AddUniqueLocation(new Location(pX, pY + 1, parent));
            }
        }

        /// <summary>
        /// Lookup by coordinates is a linear scan; the 100-node cap in FindNextMovement keeps that
        /// cost small.
        /// </summary>
        private bool AddUniqueLocation(Location location)
        {
            // ensure we don't add a location twice - prevents infinite loop
            if (lstNodes.Find(delegate(Location t) { return t.x == location.x && t.y == location.y; }) != null)
            {
                return false;
            }

            lstNodes.Add(location);
            return true;
        }

        /// <summary>
        /// Uses the A* path finding algorithm to move enemies towards a location.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="destination"></param>
        /// <returns>False if there is no way to reach the destination</returns>
        private bool FindNextMovement(byte[,] level, Location start, Location destination)
        {
            // Adds 1 to the ancestor's movement cost to determine each child's movement cost
            int moveCost = 1 + start.moveCost;
            int cheapestCost = 0;
            int cheapestCostLocation = 0;
            bool hasFoundValidLocation = false;
            int count = lstNodes.Count;

            // a limit in case something goes wrong
            if (count > 100)
            {
                return false;
            }

            for (int i = 0; i < count; i++)
            {
                // don't check places we have already visited
                if (!lstNodes[i].isClosed)
                {
                    // ensure we don't update a location's movement cost
                    if (lstNodes[i].moveCost == 0)
                    {
                        // movement cost is just 1 more than its parent - no extra effort to further move allowed
                        lstNodes[i].moveCost = moveCost;
                        lstNodes[i].heuristicCost = CalcHeuristic(lstNodes[i], destination);
                    }

                    // The heuristic cost = estimation of distance from current tile to destination
                    // The movement cost = the amount of neccessary movement to travel to that tile
                    int totalCost = lstNodes[i].moveCost + lstNodes[i].heuristicCost;
                    // Uses <=, so on a tie the later node in the list wins.
                    if (totalCost <= cheapestCost || !hasFoundValidLocation)
                    {
                        // the lower the total cost, the cheaper it is to get there
                        cheapestCost = totalCost;
                        cheapestCostLocation = i;
                        hasFoundValidLocation = true;
                    }
                }
            }

            if (!hasFoundValidLocation)
            {
                return false;
            }

            lstNodes[cheapestCostLocation].isClosed = true;
            if (lstNodes[cheapestCostLocation].x == destination.x && lstNodes[cheapestCostLocation].y == destination.y)
            {
                return true;
            }
            
            // recursion
            AddToOpenList(cheapestCostLocation, level);
            // Recurses once per expanded node; each step closes at least one node, so the
            // recursion ends within the 100-node cap.
            return FindNextMovement(level, lstNodes[cheapestCostLocation], destination);
        }

        /// <summary>
        /// Calculates the distance between two locations (not accounting for walls, only (x, y) coordinates.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="destination"></param>
        /// <returns></returns>
        private int CalcHeuristic(Location start, Location destination)
        {
            // Manhattan distance, which never overestimates on a four-way grid; for example (2,3)
            // to (5,1) gives 3 + 2 = 5.
            return Math.Abs(destination.x - start.x) + Math.Abs(destination.y - start.y);
        }

        /// <summary>
        /// Slightly simpler move method - the enemy keeps its direction and rotates once a wall is hit, so the tunnel is followed.
        /// </summary>
        /// <param name="level"></param>
        /// <param name="enemies"></param>
        /// <returns></returns>
        private bool MoveEnemyFollowTunnels(byte[,] level, List<Enemy> enemies)
        {
            isMoving = MoveEnemy(dir, level, enemies);
            if (!isMoving)
            {
                RotateDirection(level);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Cycles 1, 2, 3, 0; frame 1 is also the standing frame set when a move ends.
        /// </summary>
        private int NextFrame()
        {
            ++frame;
            if (frame == 4)
            {
                frame = 0;
            }
            return frame;
        }

        public void Update(GameTime gameTime)
        {
            if (!isMoving)
            {
                return;
            }
            float timeImpact;
            // A ratio of elapsed time to one 60 Hz frame, so a 33 ms step counts as about 2 frames
            // of movement.
            timeImpact = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / OneFrame);

            switch (dir)
            {
                case EnemyDirection.Left:
                    xOffset -= (timeImpact * WidthMovementPerFrame);
                    // Any overshoot past 64 is dropped, not carried over, so each tile move takes
                    // a whole number of updates.
                    if (xOffset <= -Level.TileSize)
                    {
                        x = destX;
                        xOffset = 0;
                        isMoving = false;
                    }
                break;
                case EnemyDirection.Right:
                    xOffset += (timeImpact * WidthMovementPerFrame);
                    if (xOffset >= Level.TileSize)
                    {
                        x = destX;
                        xOffset = 0;
                        isMoving = false;
                    }
                break;
                case EnemyDirection.Up:
                    yOffset -= (timeImpact * HeightMovementPerFrame);
                    if (yOffset <= -Level.TileSize)
                    {
                        y = destY;
                        yOffset = 0;
                        isMoving = false;
                    }
                break;
                case EnemyDirection.Down:
                    yOffset += (timeImpact * HeightMovementPerFrame);
                    if (yOffset >= Level.TileSize)
                    {
                        y = destY;
                        yOffset = 0;
                        isMoving = false;
                    }
                break;
            }

            if (isMoving)
            {
                // Steps the walk animation every 100 ms of movement; nextFrameDue starts at 0, so
                // the first moving update advances the frame at once.
                nextFrameDue -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (nextFrameDue < 0)
                {
                    NextFrame();
                    nextFrameDue = 100;
                }
            }
            else
            {
                frame = 1;
            }
        }

        #region Camera.ICameraTarget Members

        public float GetLocationX()
        {
            return x;
        }

        public float GetLocationY()
        {
            return y;
        }

        public float PercentageToleranceFromCentre()
        {
            return 0.4f;
        }

        #endregion
    }
}
