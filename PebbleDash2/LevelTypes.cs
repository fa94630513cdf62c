/*
 * Holds per-level layout data and the tile codes used in level grids. SLevelInfo gathers a level's
 * start position, time limit, counts and size. TileType numbers the tile kinds from 0, with
 * Explosion and Player set apart at 20 and 30.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.GamerServices;
using TextDrawer;
using Fireworks;

namespace PebbleDash2
{
    struct SLevelInfo
    {
        public short startX, startY;
        public short timeLimit, numGems, numEnemies, numTilesX, numTilesY;
        public bool isDarkLevel;
    }

    public enum TileType
    {
        Space = 0,
        Dirt,
        Wall,
        Boulder,
        Gem,
        Key,
        Door,
        UnlockedDoor,
        Exit,
        DirtClearing,
        DirtCleared,
        /// <summary>
        /// Marks a dark level when found in cell [0, 0] of a level file.
        /// </summary>
        DarkLevel,
        Explosion = 20,
        Player = 30,
    }
}
