using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Fireworks;

namespace PebbleDash2
{
    /// <summary>
    /// This is a game component that implements IUpdateable.
    /// </summary>
    public class Level : Microsoft.Xna.Framework.DrawableGameComponent
    {
        #region Structures

        private struct PushedBoulder
        {
            public FallingObject boulder;
            public double pushTime; // Time that we pushed the boulder
        }
        #endregion

        #region Local Constants

        // Gravity acts upon an object per second
        private const float Gravity = 150.0f;

        // There are 60 animation frames per second (for model animations)
        private const float FrameTime = 16.0f;

        // How many milliseconds the level code ticks... (the moving of boulders, enemies etc)
        public const double TickRate = 200.0;

        // Controller rumble stop rate per millisecond
        private const float RumbleStopRate = 0.01f;

        // Tile set and viewport dimensions
        public const int NumTiles = 11;
        public const int TileSize = 64;
        public const int TileWidth = 64;
        public const int TileHeight = 64;
        public const int HalfTileWidth = 32;
        public const int HalfTileHeight = 32;
        public const int NumTilesX = 22;
        public const int NumTilesY = 13;

        // Dirt edge bits
        private const int EdgeLeft = 1;
        private const int EdgeRight = 2;
        private const int EdgeTop = 4;
        private const int EdgeBottom = 8;
        private const int EdgeVariationCount = 16;

        // if the boulder is close, then rumble the controller to make the player feel more immersed
        // must exceed this distance* otherwise the rumble is too much
        private const float MaxDistanceForHeavyRumble = 20.0f;
        private const float MaxDistanceForLightRumble = 50.0f;

        #endregion

        #region Local Variables

        // ContentManager for the level
        private ContentManager content;

        // SpriteBatcher to draw the level
        private SpriteBatch spriteBatch;

        // A copy of the camera
        private Camera camera;

        // Textures used to draw the level
        private Texture2D texTiles, texBackground, texLight, texNormalLight;

        // Exit display and its model
        private ShowExit showExit;
        private Model modelExit;

        // Enemy sprite sheets
        private Texture2D[] texEnemies;

        // The components belonging to the XNA game
        GameComponentCollection Components;

        // Child components
        private ExplosionManager explosion;
        private Hud hud;
        private CavernLight light;
        private Particles particles;
        private Particles boulderParticles;
        private ParallaxBackground parallaxBg;
        private Effect fadeEffect;
        private Fireworks.Fireworks fireworks;

        // Current post-tick position of the frame for boulder bobbing
        float numFrame;

        // Dirt piece currently being cleared
        private ClearedPiece clearingDirt;

        // The player in this level
        private Player player;

        // Co-ordinates of the cavern in a single linear array
        private byte[,] level;

        // Counter for the number of milliseconds passed. Used
        // to determine every time the enemies and boulders movements
        private double frameCounter;

        // Collection of enemies in this level
        private List<Enemy> enemies;

        // List of x, y coordinates that make up the exits from this level
        private List<Point> exits;

        // Source rectangle lookups
        private Rectangle[] srcRectLUT;
        private Rectangle[] dirtRectLUT;
        private Rectangle[,] enemyRectLUT;
        private int[] tileLUTx;
        private int[] tileLUTy;

        // Controller rumble amounts
        private float boulderFallRumble;
        private float explosionRumble;

        // Boulders and gems in the cavern
        private List<FallingObject> fallingObjects;

        private double lastWait;

        private Random random = new Random();

        // Copy of the level info above
        SLevelInfo info = new SLevelInfo();

        // The boulder currently being pushed
        private PushedBoulder pushedBoulder = new PushedBoulder();
        #endregion

        #region Public Properties

        /// <summary>
        /// Underlying light source in the cavern
        /// </summary>
        public CavernLight CavernLight 
        {
            get { return light; }
        }

        /// <summary>
        /// Underlying fireworks component
        /// </summary>
        public Fireworks.Fireworks FireWorks
        {
            get {return fireworks;}
        }

        /// <summary>
        /// The player that resides in this level
        /// </summary>
        public Player Player
        {
            get { return player; }
        }
        #endregion

        #region Public Getter Funcs

        /// <summary>
        /// Get reference to collision detection level
        /// </summary>
        /// <returns>Reference to the colision info</returns>
        public byte[,] GetLevel()
        {
            return (level);
        }

        public short PlayerStartX
        {
            get{ return(info.startX); }
        }

        public short PlayerStartY
        {
            get { return (info.startY);}
        }
        #endregion

        #region Falling Objects Stuff
        // Given a grid coordinate in the level, find a falling object there
        FallingObject FindFallingObject(int x, int y)
        {
            foreach (FallingObject t in fallingObjects)
            {
                if (t.x == x && t.y == y)
                {
                    return (t);
                }
            }
            // Unlucky!
            return (null);
        }

        /// <summary>
        /// Remove a falling object from an x/y coord in the cavern
        /// </summary>
        /// <param name="x">x position</param>
        /// <param name="y">y position</param>
        void RemoveFallingObject(int x, int y)
        {
            FallingObject fallingObj = FindFallingObject(x, y);
            // The cell is cleared even when no matching object exists; List.Remove on a missing or
            // null entry just returns false.
            level[x, y] = 0;
            fallingObjects.Remove(fallingObj);
        }

        /// <summary>
        /// Iterate all the falling objects the cavern and smooth out their animation
        /// </summary>
        /// <param name="gameTime">Common game time structure</param>
        void UpdateFallingObjectsAnims(GameTime gameTime)
        {
            // The list can change size during the same frame, so the bound is re-read on every
            // pass.
            for (int i = 0; i != fallingObjects.Count; i++ )
            {
                FallingObject fallingObj = fallingObjects[i];
                // Only objects still sliding between cells need their offsets advanced.
                if (fallingObj.offsetX != 0 || fallingObj.offsetY != 0)
                {
                    fallingObj.UpdateOffsets(gameTime.ElapsedGameTime.TotalMilliseconds);
                }
            }
        }

        /// <summary>
        /// Check and see if a falling object has hit somebody/something
        /// </summary>
        /// <param name="fallingObj">The falling gem</param>
        /// <returns>True when space cleared, false when hit somebody</returns>
        bool CheckCollisions(FallingObject fallingObj)
        {
            // Only the cell directly below is checked, since falling objects only ever move down
            // by one cell per tick here.
            if (player.IsAlive)
            {
                if (fallingObj.x == player.X)
                {
                    if (fallingObj.y + 1 == player.Y)
                    {
                        if (fallingObj.isFalling)
                        {
                            RemoveFallingObject(fallingObj.x, fallingObj.y);
                            AddExplosion(player.X, player.Y, 9);
                            player.Kill();
                        }
                        // False keeps the object in place whether or not it was falling, so a
                        // resting boulder never drops onto a standing player.
                        return (false);
                    }
                }
            }
            //Sorry Ike, you were just in the way - and a killer - what did you expect after
            //spending so much time chasing the player all over the place?
            for (int i = 0, e = enemies.Count; i != e; i++)
            {
                if (fallingObj.x == enemies[i].X)
                {
                    if (fallingObj.y + 1 == enemies[i].Y)
                    {
                        if (fallingObj.isFalling)
                        {
                            // A FollowTunnels enemy yields nine gems over a 3x3 area; other
                            // enemies yield one gem at their own cell.
                            int count = enemies[i].type == Enemy.Type.FollowTunnels ? 9 : 1;
                            RemoveFallingObject(fallingObj.x, fallingObj.y);
                            AddExplosion(enemies[i].X, enemies[i].Y, count);
                            // Removing while looping is only done just before returning, so the
                            // shifted indices are never visited.
                            enemies.RemoveAt(i);
                        }
                        return (false);
                    }
                }
            }
            return (true);
        }

        /// <summary>
        /// Generic landing event for when a boulder has hit a diritude...
        /// </summary>
        /// <param name="fallingObj">The falling gem that is colliding</param>
        /// <param name="gameTime">The time interval</param>
        void FallingObjectLanded(FallingObject fallingObj, GameTime gameTime)
        {
            // It's just gem...
            if (level[fallingObj.x, fallingObj.y] == (byte)TileType.Gem)
            {
                // Play the sound and return immediately
                SoundManager.Get().PlaySound("landGem");
                return;
            }
            SoundManager.Get().PlaySound("land");

            // generic landing event
            Vector2 upVelocity = new Vector2(random.Next(10) - 5, -20 - random.Next(20));
            Vector2 downVelocity = new Vector2(random.Next(20) - 10, -random.Next(100));
            // Tile coordinates times 64 pixels; posY sits 5 pixels above the bottom of the cell
            // below, e.g. y=3 gives 251.
            float posX = fallingObj.x * TileSize;
            float posY = (fallingObj.y + 1) * TileSize - 5;

            // The random step of 4 to 7 pixels spreads roughly 8 to 14 particles across the
            // 64-pixel tile width.
            for (int i = 4; i < 60; i+=random.Next(4, 8))
            {
                boulderParticles.AddParticle(new Vector2(posX + i, posY + random.Next(10)), upVelocity, downVelocity,
                    gameTime, posY);
            }

            // Distance is measured in tiles, so the heavy band covers anything under 20 tiles away
            // and the light band 20 to 50 tiles.
            float distBetweenBoulderAndPlayer = Math.Abs(Vector2.Distance(new Vector2(player.X, player.Y),
                new Vector2(fallingObj.x, fallingObj.y)));
            if (distBetweenBoulderAndPlayer < MaxDistanceForHeavyRumble)
            {
                // Rumble scales linearly with closeness; e.g. 5 tiles away gives (20-5)/20 = 0.75,
                // added twice for the heavy band, then clamped to 1 in Update.
                float BoulderRumbleAmount = (MaxDistanceForHeavyRumble - distBetweenBoulderAndPlayer) / MaxDistanceForHeavyRumble;
                boulderFallRumble += BoulderRumbleAmount;
                boulderFallRumble += BoulderRumbleAmount;

        }
            else if (distBetweenBoulderAndPlayer < MaxDistanceForLightRumble)
            {
                // e.g. 30 tiles away gives (50-30)/50 = 0.4.
                float BoulderRumbleAmount = (MaxDistanceForLightRumble - distBetweenBoulderAndPlayer) / MaxDistanceForLightRumble;
                boulderFallRumble += BoulderRumbleAmount;
            }
        }

        /// <summary>
        /// Update falling object positions if required. Falling objects are gems
        /// and boulders only... all other things are static in the API
        /// </summary>
        /// <param name="gameTime">Common game clock</param>
        void UpdateFallingObjects(GameTime gameTime)
        {
            // Iterate and see if there are any boulders or gems to fall.
            for (int i = fallingObjects.Count, j = 0; j != i; j++)
            {
                FallingObject fallingObj = fallingObjects[j];

                // don't let the falling object fall off of the bottom of the level
                if (fallingObj.y + 1 <= level.GetUpperBound(1))
                {
                    // Simple test for gravity...
                    if (level[fallingObj.x, fallingObj.y + 1] == 0)
                    {
                        // A falling object directly above the player or an enemy explodes instead
                        // of moving; a resting object there simply stays put.
                        if (CheckCollisions(fallingObj) == true)
                        {
                            // The tile byte is carried with the object so boulders stay boulders
                            // and gems stay gems after the move.
                            byte tile = level[fallingObj.x, fallingObj.y];
                            level[fallingObj.x, fallingObj.y] = 0;
                            fallingObj.y = fallingObj.y + 1;
                            level[fallingObj.x, fallingObj.y] = tile;
                            // The offset starts at a full tile and is eased back to zero by
                            // UpdateOffsets, so the sprite is drawn one tile above its new cell
                            // and slides down.
                            fallingObj.offsetY = TileSize;

                            // Only play the sound on new or the first falling object and no others
                            if (fallingObj.isFalling == false)
                            {
                                SoundManager.Get().PlaySound("fall");
                            }
                            fallingObj.isFalling = true;
                        }
                    }
                    else if (CanFallFrom(level[fallingObj.x, fallingObj.y + 1]) == true)
                    {
                        // Test the left then right for rolling
                        if (level[fallingObj.x - 1, fallingObj.y] == 0 &&
                            level[fallingObj.x - 1, fallingObj.y + 1] == 0)
                        {
                            // Operator precedence makes this read as "x differs OR (y differs AND
                            // y+1 differs)", so any roll to a column other than the player's is
                            // allowed regardless of row.
                            if (((fallingObj.x) - 1 != player.X) || (fallingObj.y != player.Y) && (fallingObj.y + 1 != player.Y))
                            {
                                byte tile = level[fallingObj.x, fallingObj.y];
                                level[fallingObj.x, fallingObj.y] = 0;
                                fallingObj.x--;
                                level[fallingObj.x, fallingObj.y] = tile;
                                fallingObj.offsetX = -TileSize;
                                // A rolled object skips the landing logic for this tick; the
                                // continue moves on to the next object in the list.
                                continue;
                            }
                        }
                        if (level[fallingObj.x + 1, fallingObj.y] == 0 &&
                            level[fallingObj.x + 1, fallingObj.y + 1] == 0)
                        {
                            // Same precedence as the left-roll test: a column other than the
                            // player's always permits the roll.
                            if (((fallingObj.x + 1) != player.X) || (fallingObj.y != player.Y) && (fallingObj.y + 1 != player.Y))
                            {
                                byte tile = level[fallingObj.x, fallingObj.y];
                                level[fallingObj.x, fallingObj.y] = 0;
                                fallingObj.x++;
                                level[fallingObj.x, fallingObj.y] = tile;
                                fallingObj.offsetX = TileSize;
                                continue;
                            }
                        }
                        // When it's fallen, only invoke the then ONCE, not the many times in realtime
                        // Originaly code did not use the isFalling property, but it's mighty handy
                        // at just the right time
                        if (fallingObj.isFalling == true)
                        {
                            // isFalling is set only when an object drops a cell, so the landing
                            // effects fire once per fall, not every tick an object rests.
                            FallingObjectLanded(fallingObj, gameTime);
                        }
                        fallingObj.isFalling = false;
                    }
                    else
                    {
                        // At this point the falling object ISN'T falling, every time that the
                        // game performs this tick, however we still want to play the sound when
                        // it collides but only once and once only.
                        if (fallingObj.isFalling == true)
                        {
                            FallingObjectLanded(fallingObj, gameTime);
                        }
                        fallingObj.isFalling = false;
                    }
                }
            }
        }

        /// <summary>
        /// Determine given a type if this is a tile that can be fallen from
        /// </summary>
        /// <param name="type">The type of tile</param>
        /// <returns>True or false</returns>
        bool CanFallFrom(byte type)
        {
            if (type == (byte)TileType.Gem || type == (byte)TileType.Boulder ||
                type == (byte)TileType.Wall)
            {
                return (true);
            }
            return (false);
        }
        #endregion

        #region Constructor/Destructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="game">The game instance</param>
        /// <param name="gameCam">The camera that sees the cavern from up high</param>
        public Level(Game game, Camera gameCam)
            : base(game)
        {
            camera = gameCam;
            Components = game.Components;

            // Append the level to the base draw order (player = 50)
            DrawOrder = ZOrder.LevelTiles;
        }
        #endregion

        #region Initialize

        /// <summary>
        /// Allows the game component to perform any initialization it needs to before starting
        /// to run.  This is where it can query for any required services and load content.
        /// </summary>
        public override void Initialize()
        {
            CalcLookup();

            spriteBatch = new SpriteBatch(Game.GraphicsDevice);
            content = new ContentManager(Game.Content.ServiceProvider, Game.Content.RootDirectory);

            // Load the level textures and models
            texTiles = content.Load<Texture2D>("tileset");

            texLight = content.Load<Texture2D>("light");

            texNormalLight = content.Load<Texture2D>("light2");

            texBackground = content.Load<Texture2D>("background2");

            Texture2D particleTexture = content.Load<Texture2D>("dirtParticle");

            Texture2D boulderParticleTexture = content.Load<Texture2D>("boulderParticle");

            texEnemies = new Texture2D[2];
            texEnemies[0] = content.Load<Texture2D>("enemy1");
            texEnemies[1] = content.Load<Texture2D>("enemy2");

            modelExit = content.Load<Model>("exit");

            fadeEffect = content.Load<Effect>("fade");

            // Construct the player
            player = new Player(Game, camera, spriteBatch);

            // Same for explosions...
            explosion = new ExplosionManager(Game, camera);

            // Tell the game to render the explosions
            Game.Components.Add(explosion);

            particles = new Particles(Game, camera, particleTexture, 0.5f, 1f);
            Game.Components.Add(particles);

            boulderParticles = new Particles(Game,camera, boulderParticleTexture, 0.5f, 1.5f);
            Game.Components.Add(boulderParticles);

            // Construct the parallax background component and add it to the game components
            Game.Components.Add(parallaxBg = new ParallaxBackground(Game, camera, spriteBatch, texBackground));

            // Create the HUD so the player can see what's going on...
            hud = new Hud(Game);

            // Tell the game to render the hud
            Game.Components.Add(hud);

            base.Initialize();
        }

        /// <summary>
        /// Calculate the source rectangle offsets in bitmap of each tile ("Cached" as a direct lookup)
        /// </summary>
        void CalcLookup()
        {
            srcRectLUT = new Rectangle[NumTiles];

            for (int i = 0; i != NumTiles ; i++)
            {
                // Tiles sit in a single row of the sheet, so the tile byte is its column index;
                // e.g. tile 3 starts at x=192.
                srcRectLUT[i].X = i * TileWidth;
                srcRectLUT[i].Y = 0;
                srcRectLUT[i].Width = TileWidth;
                srcRectLUT[i].Height = TileHeight;
            }

            tileLUTx = new int[NumTilesX];
            for (int i = 0; i != NumTilesX; i++)
            {
                // Screen-cell to pixel offset, e.g. column 5 starts at 320 pixels.
                tileLUTx[i] = i * TileWidth;
            }

            tileLUTy = new int[NumTilesY];
            for (int i = 0; i != NumTilesY; i++)
            {
                tileLUTy[i] = i * TileHeight;
            }

            // Lookup for dirt edges
            dirtRectLUT = new Rectangle[EdgeVariationCount];
            for (int i = 0; i < EdgeVariationCount; i++)
            {
                // The first eight edge masks come from the row at y=128 and the other eight from
                // y=192, each 64 pixels wide.
                int y = i < 8 ? 128 : 192;
                dirtRectLUT[i] = new Rectangle((i % 8) * TileWidth, y, TileWidth, TileHeight);
            }

            // Lookup for enemy source rectangle offsets (aka locations ON a spritesheet)
            enemyRectLUT = new Rectangle[4, 4];
            for (int i = 0; i != 4; i++)
            {
                for (int j = 0; j != 3; j++)
                {
                    enemyRectLUT[i, j] = new Rectangle(j * 64, i * 64, 64, 64);
                }
                // The fourth animation frame reuses the second, giving a 0,1,2,1 walk cycle from
                // three drawn frames.
                enemyRectLUT[i, 3] = enemyRectLUT[i, 1];
            }
        }
        #endregion

        #region Load Level

        /// <summary>
        /// Using the assets provided, load a level into the game engine
        /// </summary>
        /// <param name="levelNum">The level number to use</param>
        public void LoadLevel(uint levelNum)
        {
            enemies = new List<Enemy>();
            exits = new List<Point>();
            fallingObjects = new List<FallingObject>();

            StringBuilder fileName = new StringBuilder("levels" + Path.DirectorySeparatorChar);
            fileName.Append("bd");
            fileName.Append(levelNum);
            fileName.Append(".lvl");

            // Load up the level
            string levelPath = Path.Combine(StorageContainer.TitleLocation, fileName.ToString());

            // Open a file handle to the level
            FileStream fileHandleLevel = new FileStream(levelPath, FileMode.Open, FileAccess.Read);
            BinaryReader binaryFileHandle = new BinaryReader(fileHandleLevel);

            // Level Header
            info.startX = binaryFileHandle.ReadInt16();
            info.startY = binaryFileHandle.ReadInt16();

            // Convert 1-indexed to 0-indexed...
            info.startX--;
            info.startY--;

            info.numGems = binaryFileHandle.ReadInt16();
            info.timeLimit = binaryFileHandle.ReadInt16();

            // Load enemies
            info.numEnemies = binaryFileHandle.ReadInt16();
            for (int i = 0; i != info.numEnemies; i++)
            {
                short type = binaryFileHandle.ReadInt16();
                short startX = binaryFileHandle.ReadInt16();
                short startY = binaryFileHandle.ReadInt16();
                short startDir = binaryFileHandle.ReadInt16();
                startX--;
                startY--;
                // Type 2 in the file means FollowPlayer; every other value becomes FollowTunnels.
                Enemy.Type enemyType = type == 2 ? Enemy.Type.FollowPlayer : Enemy.Type.FollowTunnels;
                enemies.Add(new Enemy(enemyType, startX, startY, (EnemyDirection)startDir));
            }

            info.numTilesX = binaryFileHandle.ReadInt16();
            info.numTilesY = binaryFileHandle.ReadInt16();
            // The array is indexed [x, y], while the file stores tiles row by row, so the inner
            // loop walks x.
            level = new byte[info.numTilesX, info.numTilesY];

            for (int j = 0; j != info.numTilesY; j++)
            {
                for (int i = 0; i != info.numTilesX; i++)
                {
                    // Each tile is stored as a 16-bit value and truncated to a byte.
                    byte sq = (byte)binaryFileHandle.ReadInt16();
                    level[i, j] = sq;

                    // Adder: Read from the file a boulder or a gem and this becomes a
                    // falling object to think of...
                    if (sq == (byte)TileType.Boulder || sq == (byte)TileType.Gem)
                    {
                        fallingObjects.Add(new FallingObject(i, j));
                    }

                    // Exits are an inital closeable funky dooer thingy..
                    if (sq == (byte)TileType.Exit)
                    {
                        exits.Add(new Point(i, j));
                        // Exits are hidden as walls until EnableExits turns their recorded cells
                        // back into Exit tiles.
                        level[i, j] = (byte)TileType.Wall;
                    }
                }
            }

            // Close the level files
            binaryFileHandle.Close();
            fileHandleLevel.Close();

            // Reloading a level replaces the previous light component, so the old one must leave
            // the collection first.
            if (Components.Contains(light) == true)
            {
                Components.Remove(light);
            }

            // This one reads level data to make any determinations that it needs
            info.isDarkLevel = false;
            if (level[0, 0] == (byte)TileType.DarkLevel)
            {
                info.isDarkLevel = true;
                level[0, 0] = 0;
            }

            // Set up the shadowing for this level
            light = new CavernLight(Game,info.isDarkLevel?texLight:texNormalLight, player, camera, 130);
            light.DrawOrder = ZOrder.CavernLight; // Bring the level in to foreground...
            light.Initialize();
            Components.Add(light);

            // Enable exits if there are no gems
            if (info.numGems == 0)
            {
                // With no gems to collect the exits open at once, without the exit display.
                EnableExits(false);
            }

            // remove the current gem/spacesuit
            level[info.startX, info.startY] = (byte)TileType.Space;

            hud.UpdateGems(info.numGems);

            SoundManager.Get().PlayLevelMusic();

            // Supply information to initialize the player to play this level...
            player.InitForLevel(this);

            Helpers.SetPresenceModeValue(GamerPresenceMode.PlayingLevel, (int)levelNum);

            // Hack hack hack hackity hack
            if(levelNum == 23)
            {
                // Level 23 gets this cell overwritten after loading.
                level[14, 12] = (byte)TileType.Key;
                
            }
        }

        #endregion

        #region Level Complete stuff

        /// <summary>
        /// Player has finished this level, complete the formalities!
        /// </summary>
        void CompletedLevel()
        {
            SoundManager.Get().StopMusic();
            SoundManager.Get().PlaySound("Congrats");

            player.CompletedLevel = true;

            // Spawn a fireworks show.. yeah!
            Components.Add(fireworks = new Fireworks.Fireworks(Game, fadeEffect));
            fireworks.DrawOrder = ZOrder.Fireworks;
        }

        /// <summary>	
        /// Check and see if we should display some fireworks on screen
        /// </summary>
        void CheckAndAddFireworks()
        {
            if (fireworks != null)
            {
                // one in thirty chance of a new firework each update
                if (random.Next(0, 30) == 1)
                {
                    SoundManager.Get().PlaySound("Firework");
                    fireworks.AddFirework(random.Next(0, 384), random.Next(0, 256));
                }
            }
        }
        #endregion

        #region Destructor Code...

        protected override void Dispose(bool disposing)
        {
            content.Dispose();
            Components.Remove(light);
            Components.Remove(explosion);
            Components.Remove(hud);
            Components.Remove(particles);
            Components.Remove(boulderParticles);
            Components.Remove(parallaxBg);
            Components.Remove(showExit);
            Components.Remove(fireworks);

            // Thou shalt remove thee clearing piece
            List<IGameComponent> temp = new List<IGameComponent>();
            foreach (IGameComponent component in Components)
            {
                if (component is ClearedPiece)
                {
                    temp.Add(component);
                }
            }
            foreach (IGameComponent component in temp)
            {
                Components.Remove(component);
            }
            // light has a circular dependancy with some other objects (player, camera)
            // so i'm going to set these objects as null so we are not heaping with
            // no longer used objects...
            light = null;
            explosion = null;
            hud = null;
            particles = null;
            boulderParticles = null;
            player = null;
            showExit = null;
            fireworks = null;

            base.Dispose(disposing);
        }
        #endregion
        #region Collision/ttches / puts / whyd oyou keep doing that?
        int IsEnemyPosition(int x, int y)
        {
            for (int i = 0; i != enemies.Count; i++)
            {
                // Checking the destination as well as the current cell blocks boulders and the
                // player from moving into a cell an enemy is about to enter.
                if ((x == enemies[i].X && y == enemies[i].Y) ||
                    (x == enemies[i].DestX && y == enemies[i].DestY))
                {
                    // Returns the index of the first matching enemy, or -1 when no enemy occupies
                    // or targets the cell.
                    return (i);
                }
            }
            // Nope!
            return (-1);
        }

        bool CheckPlayerEnemyCollision()
        {
            if (player.IsAlive == false)
            {
                return (false);
            }
            // IsEnemyPosition also matches an enemy's destination cell, so walking into the cell
            // an enemy is heading for counts as a hit.
            int enemyNum = IsEnemyPosition(player.X, player.Y);
            if (enemyNum != -1)
            {
                AddExplosion(player.X, player.Y, 9);
                player.Kill();
                enemies.RemoveAt(enemyNum);
                return (true);
            }
            return (false);
        }

        /// <summary>
        /// Create exits and play the "opening" sound...
        /// </summary>
        /// <param name="displayExitLogo">Balloon and streamer</param>
        void EnableExits(bool displayExitLogo)
        {
            SoundManager.Get().PlaySound("exitOpen");

            for (int i = 0; i != exits.Count; i++)
            {
                level[exits[i].X, exits[i].Y] = (byte)TileType.Exit;
            }
            if (displayExitLogo == true)
            {
                Components.Add(showExit = new ShowExit(Game, modelExit));
            }
        }

        void AddExplosion(int srcX, int srcY, int convertToGems)
        {
            SoundManager.Get().PlaySound("Crush");
            SoundManager.Get().PlaySound("explosion");

            const float maxExplosionRumbleAmount = 0.3f;
            // Each explosion adds 0.3; stacked explosions are clamped to 1 in Update.
            explosionRumble += maxExplosionRumbleAmount;

            // Calcluate the extents of the edges of the explosion
            int minX = srcX;
            int maxX = srcX;
            int minY = srcY;
            int maxY = srcY;

            // Any count above one widens the blast to the 3x3 block around the source; a count of
            // one or zero affects only the source cell.
            if (convertToGems > 1)
            {
                minX = srcX - 1;
                maxX = srcX + 1;
                minY = srcY - 1;
                maxY = srcY + 1;
            }

            // Scan over the explosion region
            for (int xRunner = minX; xRunner <= maxX; xRunner++)
            {
                for (int yRunner = minY; yRunner <= maxY; yRunner++)
                {
                    // Indices are not range-checked, so the blast relies on the source not sitting
                    // on the cavern's outer border.
                    TileType runner = (TileType)level[xRunner, yRunner];
                    switch (runner)
                    {
                        case TileType.Wall:
                        case TileType.Gem:
                        case TileType.Key:
                        case TileType.Door:
                        case TileType.UnlockedDoor:
                        case TileType.Exit:
                            // Don't handle these cases...
                            continue;
                        case TileType.Boulder:
                            RemoveFallingObject(xRunner, yRunner);
                            break;
                        default:
                            break;
                    }
                    // Gems are handed out in scan order, column by column, until the count runs
                    // out, so blocked cells shrink the total created.
                    if (convertToGems > 0)
                    {
                        // Convert to a gem
                        level[xRunner, yRunner] = (byte)TileType.Gem;
                        // Each new gem needs its own falling object so it obeys gravity like a
                        // loaded gem.
                        fallingObjects.Add(new FallingObject(xRunner, yRunner));
                        convertToGems--;
                    }
                    // Player in explosion?
                    if (player.X == xRunner && player.Y == yRunner)
                    {
                        player.Kill();
                        // Killing the player here starts a nested nine-gem blast centred on the
                        // player, which recurses through this same method.
                        AddExplosion(xRunner, yRunner, 9);
                    }
                    explosion.AddExplosion(xRunner, yRunner);
                }
            }
        }

        /// <summary>
        /// Add Particles for dirt that has been shifted
        /// </summary>
        /// <param name="x">tile x position in level code</param>
        /// <param name="y">tile y positional info</param>
        /// <param name="dir">direction of the dirt block shift</param>
        /// <param name="gameTime">time so far</param>
        void AddDirtParticles(int x, int y, Direction dir, GameTime gameTime)
        {
            // Create an X/Y position of the dirt shift
            float xCoord = x * TileSize;
            float yCoord = y * TileSize;

            Vector2 leftVelocity, downVelocity;
            Vector2 positionVector = new Vector2(xCoord, yCoord);

            switch (dir)
            {
                case Direction.Up:
                    leftVelocity = new Vector2(random.Next(10), random.Next(20));
                    downVelocity = new Vector2(random.Next(20), Gravity + random.Next(50));
                    break;
                case Direction.Left:
                    leftVelocity = new Vector2(30 + random.Next(50), random.Next(20));
                    downVelocity = new Vector2(random.Next(50), Gravity + random.Next(50));
                    break;
                case Direction.Down:
                    leftVelocity = new Vector2(random.Next(10), -20 - random.Next(20));
                    downVelocity = new Vector2(random.Next(20), Gravity + random.Next(50));

                    positionVector = new Vector2(xCoord, yCoord + HalfTileHeight); // Bottom edge...
                    break;

                case Direction.Right:
                    leftVelocity = new Vector2(-30 - random.Next(50), random.Next(20));
                    downVelocity = new Vector2(random.Next(50), Gravity + random.Next(50));
                    break;
                default:
                    leftVelocity = Vector2.Zero;
                    downVelocity = Vector2.Zero;
                    break;
            }

            // Find floor...
            int scanDown = y + 5;
            if (scanDown >= info.numTilesY)
            {
                scanDown = info.numTilesY - 1;
            }

            int i;
            for (i = y + 1; i < scanDown; i++)
            {
                if (level[x, i] != (byte)TileType.Space)
                    break;
            }
            if (dir == Direction.Down)
            {
                i += 1;
            }
            float floor = i * TileSize - 5;

            // Add Super Duper ultra smooth dirt particles!
            for (i = 4; i < 40; i += random.Next(4, 10))
            {
                if (dir == Direction.Left || dir == Direction.Right)
                {
                    particles.AddParticle(new Vector2(positionVector.X + random.Next(10), positionVector.Y + i),
                        leftVelocity, downVelocity, gameTime, floor);
                }
                if (dir == Direction.Up || dir == Direction.Down)
                {
                    particles.AddParticle(new Vector2(positionVector.X + i, positionVector.Y + random.Next(10)),
                        leftVelocity, downVelocity, gameTime, floor);
                }
            }
        }

        /// <summary>
        /// Move the player to a location in the cavern, performing all the necessary movements.
        /// </summary>
        /// <param name="player">The player object pushing the gem</param>
        /// <param name="x">The x coord in the cavern being pushed into</param>
        /// <param name="y">The y coordinate in the cavern being pushed into</param>
        /// <param name="dir">The direction of the box...?</param>
        /// <param name="gameTime">Overall clock for the game</param>
        /// <returns>True if moved, false otherwise. (e.g hit wall)</returns>
        public bool MovePlayer(Player player, int x, int y, Direction dir, GameTime gameTime)
        {
            
            // Moves outside the cavern are refused before the array is touched.
            if (x >= info.numTilesX || x < 0 ||
                y >= info.numTilesY || y < 0)
            {
                return (false);
            }
            TileType currentTile = (TileType)level[x, y];

            // Test: has the boulder stopped being pushed?
            if(pushedBoulder.boulder != null && currentTile != TileType.Boulder)
            {
                pushedBoulder.boulder = null;
            }

            switch (currentTile)
            {
                case TileType.Wall:
                    // Wall? Don't move...
                    return (false);
                case TileType.Door:
                    if (player.RemoveKey() == false)
                    {
                        return (false);
                    }
                    hud.UpdateKeys(player.Keys);
                    SoundManager.Get().PlaySound("doorOpen");
                    level[x, y] = (byte)TileType.UnlockedDoor; // Convert to opened door...
                    break;
                case TileType.Boulder:
                    int newBoulderPos;
                    if (dir == Direction.Left)
                    {
                        newBoulderPos = x - 1;
                    }
                    else if (dir == Direction.Right)
                    {
                        newBoulderPos = x + 1;
                    }
                    else
                    {
                        // Pushing up or down leaves the target as the boulder's own cell, which is
                        // never Space, so vertical pushes never move a boulder.
                        newBoulderPos = x;
                    }
                    // Test the level is empty there, move the boulder accordingly...
                    if (level[newBoulderPos, y] == (byte)TileType.Space &&
                        IsEnemyPosition(newBoulderPos, y) == -1)
                    {
                        FallingObject newBoulder = FindFallingObject(x, y);
                        // The first push only records the boulder and a deadline; the boulder
                        // moves on a later push after that deadline, and the player stays put
                        // meanwhile.
                        if (newBoulder == pushedBoulder.boulder)
                        {
                            // Test if we've pushed long enough(tm) to move this boulder
                            if (gameTime.TotalGameTime.TotalMilliseconds > pushedBoulder.pushTime)
                            {
                                level[newBoulderPos, y] = (byte)TileType.Boulder;
                                level[x, y] = (byte)TileType.Space;
                                newBoulder.x = newBoulderPos;
                                if (dir == Direction.Left)
                                {
                                    newBoulder.offsetX = -TileSize;
                                }
                                else
                                {
                                    newBoulder.offsetX = TileSize;
                                }
                            }
                            

                            // No matter what, instead of the player moving, then the boulder has...
                            return (true);
                        }
                            pushedBoulder.boulder = newBoulder;
                            // TotalMilliseconds is in milliseconds, so the added 0.3 is a fraction
                            // of one millisecond.
                            pushedBoulder.pushTime = gameTime.TotalGameTime.TotalMilliseconds + 0.3; // Time in future to move...
                    }
                    // The player does not move into a boulder's cell whether or not the push has
                    // started.
                    return (false);
                case TileType.Dirt:
                    // Deduce the dirt bounary
                    int clearingDirtEdges = DeduceDirtEdges(x, y);

                    // Create a clearing piece
                    Components.Add(new ClearedPiece(Game, camera, texTiles, x, y,
                        (byte)TileType.DirtClearing, dir, dirtRectLUT[clearingDirtEdges], level));

                    // Create the particles
                    AddDirtParticles(x, y, dir, gameTime);

                    SoundManager.Get().PlaySound("clearDirt");
                    // The cell is marked cleared rather than Space so it still counts as dirt for
                    // neighbouring edge masks and is not yet treated as open.
                    level[x, y] = (byte)TileType.DirtCleared; // In case we hit a boulder/gem some how :)
                    break;
                case TileType.Gem:
                    player.AddGem();
                    // gemsLeft hits zero exactly once, opening the exits; later pickups push it
                    // negative, which is clamped only for the HUD.
                    int gemsLeft = info.numGems - player.GemsCollected;
                    if (gemsLeft == 0)
                    {
                        EnableExits(true);
                    }
                    else if (gemsLeft < 0)
                    {
                        gemsLeft = 0;
                    }
                    hud.UpdateGems(gemsLeft);
                    SoundManager.Get().PlaySound("pickup");

                    // GET THE GEM!
                    ClearedPiece piece = new ClearedPiece(Game, camera, texTiles, x, y,
                        level[x, y], dir, srcRectLUT[level[x, y]]);

                    Components.Add(piece);

                    // Remove from falling object array and remove synonymous entry in the cavern
                    RemoveFallingObject(x, y);
                    level[x, y] = (byte)TileType.Space;
                    break;

                case TileType.Key:
                    player.AddKey();
                    SoundManager.Get().PlaySound("collectKey");

                    // Remove the key piece
                    ClearedPiece keyClear = new ClearedPiece(Game, camera, texTiles,
                        x, y, level[x, y], dir, srcRectLUT[level[x, y]]);

                    Components.Add(keyClear);
                    hud.UpdateKeys(player.Keys);
                    level[x, y] = (byte)TileType.Space;
                    break;
                case TileType.UnlockedDoor:
                    break;
                case TileType.Exit:
                    break;
                default:
                    break;
            }
            // You CAN move now(now you can run, all up town...)
            return (true);
        }

        /// <summary>
        /// Callback when the clearing dirt piece is deleted. If we do not do this,
        /// then we will scan over the level before the player has seen the dirt
        /// partical hit the exit to release them into the wild :)
        /// </summary>
        /// <param name="sender">The sending object - being clearedPiece (and no other we'd hope!)</param>
        /// <param name="e">The delete instigator instigated EventArgs</param>
        void clearingDirt_Disposed(object sender, EventArgs e)
        {
            // Frees the cell only once the clearing animation has finished.
            level[clearingDirt.TileX, clearingDirt.TileY] = (byte)TileType.Space;
            clearingDirt = null;
        }

        /// <summary>
        /// Deduce wether an portion of dirt has an edge or is bordered by another
        /// dirt block, or dirt cleared block.
        /// </summary>
        /// <param name="x">x level coordinate</param>
        /// <param name="y">y level coordinate</param>
        /// <returns>The bit field edge of level data</returns>
        int DeduceDirtEdges(int x, int y)
        {
            int dirtTest = 0;
            // Neighbours are read without range checks, so dirt is assumed never to lie on the
            // cavern's outer border.
            if (level[x - 1, y] == (byte)TileType.Dirt || level[x - 1, y] == (byte)TileType.DirtCleared)
            {
                dirtTest |= EdgeLeft;
            }
            if (level[x + 1, y] == (byte)TileType.Dirt || level[x + 1, y] == (byte)TileType.DirtCleared)
            {
                dirtTest |= EdgeRight;
            }
            if (level[x, y - 1] == (byte)TileType.Dirt || level[x, y - 1] == (byte)TileType.DirtCleared)
            {
                dirtTest |= EdgeTop;
            }
            if (level[x, y + 1] == (byte)TileType.Dirt || level[x, y + 1] == (byte)TileType.DirtCleared) {
                dirtTest |= EdgeBottom;
            }
            return (dirtTest);
        }
        #endregion

        #region Update Loop for main game
        /// <summary>
        /// Allows the game component to update itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Update(GameTime gameTime)
        {
            if(player.CompletedLevel)
            {
                CheckAndAddFireworks();
            }
            // Is player standing in a level exit?
            if (level[player.X, player.Y] == (byte)TileType.Exit)
            {
                if (player.CompletedLevel == false)
                {
                    CompletedLevel();
                }
            }

            frameCounter += gameTime.ElapsedGameTime.TotalMilliseconds;
            // Number of whole ticks owed since the last frame; e.g. 450 ms accumulated at 200 ms
            // per tick gives 2 ticks, and the remainder of 50 ms carries over once the modulo
            // below runs inside the loop.
            int ticksDue = (int)(frameCounter / TickRate);
            for (int i = 0; i < ticksDue; i++)
            {
                // Falling objects move before the player and enemies within a tick, so a boulder
                // that drops this tick is already in its new cell when collisions with the player
                // are tested.
                UpdateFallingObjects(gameTime);
                player.UpdateMovement(gameTime);
                // The modulo only runs when at least one tick is due, so time below one tick keeps
                // accumulating between frames instead of being lost.
                frameCounter %= TickRate;

                for (int j = 0; j < enemies.Count; j++)
                {
                    enemies[j].MoveEnemy(level, enemies, player.X, player.Y);
                }
            }
            // Smooth the tick movements every frame
            UpdateFallingObjectsAnims(gameTime);
            player.Update(gameTime);

            // Lower gamepad rumble if there is still some vibration going on
            GamePad.SetVibration(Game1.CurrentPlayer, boulderFallRumble, explosionRumble);
            // At 0.01 per millisecond a full rumble of 1.0 fades to zero in 100 ms.
            boulderFallRumble -= RumbleStopRate * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            boulderFallRumble = MathHelper.Clamp(boulderFallRumble, 0.0f, 1.0f);

            explosionRumble -= RumbleStopRate * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            explosionRumble = MathHelper.Clamp(explosionRumble, 0.0f, 1.0f);
            
            for (int i = 0; i < enemies.Count; i++)
            {
                enemies[i].Update(gameTime);
            }
            CheckPlayerEnemyCollision();

            // The boulders 'bob' on the screen, so they are noticeable..
            // Just repeat the frame animation we have over multiple frames
            {
                // One frame per 16 ms, cycling 0 to 59 roughly once a second.
                numFrame = ((int)((float)gameTime.TotalGameTime.TotalMilliseconds / FrameTime) % 60);

                // Clamp the frame numbers
                if (numFrame > 30.0)
                {
                    // Folds the cycle into a triangle wave, e.g. frame 45 becomes 15, so the value
                    // rises 0 to 30 and falls back.
                    numFrame = 30.0f - (numFrame - 30.0f);
                }
            }
            base.Update(gameTime);
        }
        #endregion

        #region Drawing code...
        /// <summary>
        /// Actually draw the level
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            // Calculate camera view offsets into the screen
            int xLoc = camera.GetX() / TileWidth;
            int yLoc = camera.GetY() / TileHeight;

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState,
                Matrix.CreateTranslation(-camera.GetXOffset(), -camera.GetYOffset(), 0.0f));
            {
                // Draw the level first...
                DrawLevelTiles(xLoc, yLoc);
            }
            spriteBatch.End();

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
            {
                DrawEnemies(xLoc, yLoc);
                player.Draw();
            }
            spriteBatch.End();

            base.Draw(gameTime);
        }

        /// <summary>
        /// Draw the Dirt, walls, exits, keys, faller in the cavern - not Enemies, particles, explosions, player
        /// </summary>
        /// <param name="xLoc">X coordinate in the cavern</param>
        /// <param name="yLoc">Y Coordinate in the cavern</param>
        void DrawLevelTiles(int xLoc, int yLoc)
        {
            // Rotations for boulders...
            float fallingObjAngle = -(15.0f) + numFrame;

            // We only need to render the tiles that the user can see
            for (int i = 0; i != NumTilesX; i++)
            {
                for (int j = 0; j != NumTilesY; j++)
                {
                    int xCoord = i + xLoc;
                    int yCoord = j + yLoc;

                    // Ensure that we draw only to the cavern dimensions
                    if (xCoord >= 0 && xCoord < info.numTilesX && yCoord >= 0 && yCoord < info.numTilesY)
                    {
                        switch (level[xCoord, yCoord])
                        {
                            case (byte)TileType.Space:
                                continue;
                            case (byte)TileType.DirtCleared:
                                // Where all the dirty things get cleared up :)
                                continue;
                            case (byte)TileType.Boulder:
                            case (byte)TileType.Gem:
                                FallingObject obj = FindFallingObject(xCoord, yCoord);
                                if (obj != null)
                                {
                                    // A moving object is drawn shifted back by its remaining
                                    // offset, so it slides toward its cell; only resting boulders
                                    // get the bobbing rotation.
                                    if (obj.offsetX != 0 || obj.offsetY != 0)
                                    {
                                        spriteBatch.Draw(texTiles, new Rectangle(tileLUTx[i] - (int)obj.offsetX,
                                            tileLUTy[j] - (int)obj.offsetY,
                                            TileWidth, TileHeight),
                                            srcRectLUT[level[xCoord, yCoord]], Color.White);
                                    }
                                    else
                                    {
                                        // +32 offset: we're rotating around the midpoint of our equations
                                        // for the display space.
                                        if (level[xCoord, yCoord] == (byte)TileType.Boulder)
                                        {
                                            // Rotating around the sprite centre needs the
                                            // destination moved by half a tile to keep the tile in
                                            // place.
                                            spriteBatch.Draw(texTiles, new Rectangle(tileLUTx[i] + HalfTileWidth, tileLUTy[j] + HalfTileHeight,
                                                TileWidth, TileHeight),
                                                srcRectLUT[level[xCoord, yCoord]], Color.White,
                                                MathHelper.ToRadians(fallingObjAngle),
                                                new Vector2(HalfTileWidth, HalfTileHeight),
                                                SpriteEffects.None, 0.0f);
                                        }
                                        else //if gem
                                        {
                                            spriteBatch.Draw(texTiles, new Vector2(tileLUTx[i], tileLUTy[j]),
                                                srcRectLUT[level[xCoord, yCoord]], Color.White);

                                        }
                                    }
                                }
                                break;
                            case (byte)TileType.Dirt:
                                // Deduce the dirt edges...
                                int dirtTest = DeduceDirtEdges(xCoord, yCoord);

                                spriteBatch.Draw(texTiles, new Vector2(tileLUTx[i], tileLUTy[j]),
                                    dirtRectLUT[dirtTest], Color.White);
                                break;
                            default:
                                spriteBatch.Draw(texTiles, new Vector2(tileLUTx[i], tileLUTy[j]),
                                    srcRectLUT[level[xCoord, yCoord]], Color.White);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Once the level has been drawn, then we need to draw the creatures that
        /// are likely going to be after us... called Enemies actually!
        /// </summary>
        /// <param name="xLoc">X coordinate in cavern to draw at</param>
        /// <param name="yLoc">Y coordinate in cavern level</param>
        void DrawEnemies(int xLoc, int yLoc)
        {
            int endX = xLoc + NumTilesX;
            int endY = yLoc + NumTilesY;

            foreach (Enemy creature in enemies)
            {
                // Only enemies within the visible cell range are drawn, which also keeps the
                // lookup indices in bounds.
                if (creature.X >= xLoc && creature.X < endX &&
                    creature.Y >= yLoc && creature.Y < endY)
                {
                    int creatureX = tileLUTx[creature.X - xLoc];
                    int creatureY = tileLUTy[creature.Y - yLoc];
                    // This batch has no translation matrix, so the camera's sub-tile offset is
                    // subtracted by hand.
                    creatureX += (creature.XOffset - (int)camera.GetXOffset());
                    creatureY += (creature.YOffset - (int)camera.GetYOffset());

                    spriteBatch.Draw(texEnemies[creature.SpriteSheet], new Vector2(creatureX, creatureY),
                        enemyRectLUT[(int)creature.Direction, creature.Frame], Color.White);
                }
            }
        }
        #endregion
    }
}
