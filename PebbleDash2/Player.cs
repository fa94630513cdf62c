using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using pebbledashCommonLib;

namespace PebbleDash2
{
	public class Player : Camera.ICameraTarget
	{
		public const float TilesPerSecond = 5.0f;
		public const float HeightMovementPerSecond = 320.0f;
		public const float WidthMovementPerSecond = 320.0f;

		// pixels per frame to draw movement between tiles
		private const float HeightMovementPerFrame = 5.3333335f;
		private const float WidthMovementPerFrame = 5.3333335f;
		/// <summary>
		/// Sixteen ms stands for one 60 Hz frame; a 33 ms update gives dt of about 2.06, so the
		/// step grows with frame time.
		/// </summary>
		private const double OneFrame = 16.0;

		//Controller how much to count DPad button press as thumbstick
		public const float ToleranceDpadAsThumbstick = 0.8f;

		#region Game and Graphics Attributes
		private SpriteBatch spriteBatch;
		private ContentManager content;
		/// <summary>
		/// texture for explorer dude thingy
		/// </summary>
		private Texture2D texPlayer;
		private Camera camera;
		private Level level;
		/// <summary>
		/// keep track of timings for when to switch frames for animation sake
		/// </summary>
		private float nextFrameDue;

		public bool CompletedLevel;

		/// <summary>
		/// source rect in source image for drawing frames
		/// </summary>
		private Rectangle[,] rectDirections;

		/// <summary>
		/// current frame for animation
		/// </summary>
		private int frame;

		/// <summary>
		/// current direction player is facing
		/// </summary>
		private Direction direction;
		/// <summary>
		/// player inputted next direction if still moving
		/// </summary>
		private Direction nextDirection;

		/// <summary>
		/// alive means dirt before player gets destroyed
		/// </summary>
		private bool isAlive;

		private int numControllerWaitFrames;

		#region Player Properties
		private short gemsCollected;
		public bool IsAlive
		{
			get { return isAlive; }
		}

		public short GemsCollected
		{
			get { return gemsCollected; }
		}

		public void AddGem()
		{
			gemsCollected++;
		}

		private uint keys;
		public uint Keys
		{
			get { return keys; }
		}

		public void AddKey()
		{
			keys++;
		}

		public bool RemoveKey()
		{
			if (keys == 0)
			{
				return false;
			}

			keys--;
			return true;
		}

		private float x;
		private float y;
		public int X
		{
			// Uses the destination, not the drawn position, so while moving X and Y already report
			// the tile being entered.
			get { return (int)(destX / PebbleDash2.Level.TileSize); }
		}
		public int Y
		{
			get { return (int)(destY / PebbleDash2.Level.TileSize); }
		}

		private float destX;
		private float destY;

		/// <summary>
		/// get x offset into tile
		/// </summary>
		/// <returns></returns>
		public float GetXOffset()
		{
			// Truncated to whole pixels although the return type is float.
			return (int)(x % PebbleDash2.Level.TileSize);
		}

		/// <summary>
		/// get y offset into tile
		/// </summary>
		/// <returns></returns>
		public float GetYOffset()
		{
			return (int)(y % PebbleDash2.Level.TileSize);
		}

		private bool isMoving;
		#endregion

		#endregion

		#region Constructor and Initialization
		/// <summary>
		/// store values, load content
		/// initialise tile lookups to use for drawing textures
		/// </summary>
		/// <param name="game">Game</param>
		/// <param name="gameCam">Camera</param>
		/// <param name="spBatch">Spritebatch</param>
		public Player(Game game, Camera gameCam,  SpriteBatch spBatch)
		{
			//content manager with game content
			camera = gameCam;
			content = new ContentManager(game.Content.ServiceProvider, game.Content.RootDirectory);
			this.spriteBatch = spBatch;
			texPlayer = content.Load<Texture2D>("player");
			CalcTileLookup();
		}

		/// <summary>
		/// set attributes so this player is ready for next level to play
		/// </summary>
		/// <param name="newLevel">The new level to work out for</param>
		public void InitForLevel(Level newLevel)
		{
			level = newLevel;

			// Both drawn and destination positions start on the same tile, so the player is not
			// moving at level start.
			destX = x = level.PlayerStartX * PebbleDash2.Level.TileSize;
			destY = y = level.PlayerStartY * PebbleDash2.Level.TileSize;

			isMoving = false;
			direction = Direction.Down;
			nextDirection = Direction.None;
			gemsCollected = 0;
			keys = 0;
			CompletedLevel = false;
			isAlive = true;
		}

		#endregion

		#region Update Player
		/// <summary>
		/// Updates the player animation frame based on gameTime and checks the Controller
		/// </summary>
		/// <param name="gameTime">GameTime</param>
		public void Update(GameTime gameTime)
		{
			//check if player is still alive to move
			if (!isAlive)
			{
				return;

			}

			/// check if player is moving
			if (isMoving)
			{
				/// ==============================================

				/// increment frame after a certain time has passed

				/// ==============================================

				/// keep track of game time to determine when to do animation
				nextFrameDue -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;


				/// has time passed for new frame
				if (nextFrameDue < 0.0)
				{
					// Animation advances only while moving, one frame every 100 ms.
					NextFrame();

					/// set new time
					nextFrameDue = 100;

					// Set to 5 in UpdateMovement and counted down here; nothing else reads it.
					if (numControllerWaitFrames > 0)
						numControllerWaitFrames--;
				}

				/// ==============================================

				/// move player in direction facing if not stopped

				/// ==============================================

				/// calculate number of frames passed per second
				float dt = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / OneFrame);

				/// move player if needed
				MovePlayer(dt);

			}
			else if (CompletedLevel)
			{
				/// level done, shrink the player away
				level.Game.Components.Add(new ClearedPiece(level.Game,
					camera, texPlayer, X, Y, (byte)TileType.Player, Direction.Up, rectDirections[0, 3]));
				isAlive = false;
			}

			/// ==============================================

			/// get next player movement

			/// ==============================================

			if (!isMoving)
			{
				/// ==============================================

				/// Check for input by controller

				/// ==============================================

				GamePadState gp = Game1.gamePadState;
				// Order sets priority: up beats down beats left beats right when several are held.
				// A held direction is kept as nextDirection until UpdateMovement uses it.
				if (gp.IsButtonDown(Buttons.LeftThumbstickUp, ToleranceDpadAsThumbstick) || gp.IsButtonDown(Buttons.DPadUp))
				{
					nextDirection = Direction.Up;
				}
				else if (gp.IsButtonDown(Buttons.LeftThumbstickDown, ToleranceDpadAsThumbstick) || gp.IsButtonDown(Buttons.DPadDown))
				{
					nextDirection = Direction.Down;
				}
				else if (gp.IsButtonDown(Buttons.LeftThumbstickLeft, ToleranceDpadAsThumbstick) || gp.IsButtonDown(Buttons.DPadLeft))
				{
					nextDirection = Direction.Left;
				}
				else if (gp.IsButtonDown(Buttons.LeftThumbstickRight, ToleranceDpadAsThumbstick) || gp.IsButtonDown(Buttons.DPadRight))
				{
					nextDirection = Direction.Right;
				}
			}
		}

		/// <summary>
		/// Starts a move only when standing still with a queued direction; the player moves only if
		/// Level.MovePlayer accepts the target tile.
		/// </summary>
		public void UpdateMovement(GameTime gameTime)
		{
			/// player can't move
			if (isMoving || nextDirection == Direction.None || !isAlive || CompletedLevel)
			{
				return;
			}

			/// do not process the next input direction for the number of frames
			numControllerWaitFrames = 5;
			/// move player
			direction = nextDirection;
			nextDirection = Direction.None;

			switch (direction)
			{
				case (Direction.Up):
					// The tile is computed from the drawn position x, y, which equals the
					// destination whenever isMoving is false.
					if (level.MovePlayer(this, (int)(x / PebbleDash2.Level.TileSize), (int)(y / PebbleDash2.Level.TileSize) - 1, direction, gameTime))
					{
						destY = y - PebbleDash2.Level.TileSize;
						isMoving = true;
					}
					break;

				case (Direction.Down):
					if (level.MovePlayer(this, (int)(x / PebbleDash2.Level.TileSize), (int)(y / PebbleDash2.Level.TileSize) + 1, direction, gameTime))
					{
						destY = y + PebbleDash2.Level.TileSize;
						isMoving = true;
					}
					break;

				case (Direction.Left):
					if (level.MovePlayer(this, (int)(x / PebbleDash2.Level.TileSize) - 1, (int)(y / PebbleDash2.Level.TileSize), direction, gameTime))
					{
						destX = x - PebbleDash2.Level.TileSize;
						isMoving = true;
					}
					break;

				case (Direction.Right):
					if (level.MovePlayer(this, (int)(x / PebbleDash2.Level.TileSize) + 1, (int)(y / PebbleDash2.Level.TileSize), direction, gameTime))
					{
						destX = x + PebbleDash2.Level.TileSize;
						isMoving = true;
					}
					break;
			}
		}
		#endregion

		/// <summary>
		/// moves player
		/// </summary>
		/// <param name="numFrames">number of frames to move over</param>
		private void MovePlayer(float numFrames)
		{
			// Overshoot snaps to the destination and ends the move, so a long frame never carries
			// the player past the tile.
			switch (direction)
			{
				case (Direction.Left):
					x -= numFrames * WidthMovementPerFrame;
					if (x < destX)
					{
						x = destX;
						isMoving = false;
					}
					break;
				case (Direction.Right):
					x += numFrames * WidthMovementPerFrame;
					if (x > destX)
					{
						x = destX;
						isMoving = false;
					}
					break;
				case (Direction.Up):
					y -= numFrames * HeightMovementPerFrame;
					if (y < destY)
					{
						y = destY;
						isMoving = false;
					}
					break;
				case (Direction.Down):
					y += numFrames * HeightMovementPerFrame;
					if (y > destY)
					{
						y = destY;
						isMoving = false;
					}
					break;
			}
		}

		/// <summary>
		/// loop around to the first frame if gone past last frame
		/// </summary>
		/// <returns>the new index</returns>
		private int NextFrame()
		{

			frame++;
			// Wraps over the four animation columns of the sprite sheet.
			if (frame == 4)
				frame = 0;
			return frame;
		}

		/// <summary>
		/// If player gets trapped by Boulder etc
		/// </summary>
		public void Kill()
		{
			isAlive = false;
		}

		/// <summary>
		/// Draw player
		/// </summary>
		public void Draw()
		{
			if (!isAlive)
				return;

			// Row is taken from the Direction enum value, so the sheet rows must match its order.
			Rectangle source = rectDirections[frame, (int)direction];
			Rectangle dest = new Rectangle((int)x - camera.GetX(), (int)y - camera.GetY(), Level.TileSize, Level.TileSize);
			spriteBatch.Draw(texPlayer, dest, source, Color.White);
		}

		float Camera.ICameraTarget.PercentageToleranceFromCentre()
		{
			return 0.4f;
		}

		float Camera.ICameraTarget.GetLocationX()
		{
			return x;
		}

		float Camera.ICameraTarget.GetLocationY()
		{
			return y;
		}

		/// <summary>
		/// populate lookup table for tiles
		/// </summary>
		private void CalcTileLookup()
		{
			// Indexed as [frame, row], with 64-pixel cells: [2, 1] is at (128, 64).
			rectDirections = new Rectangle[4, 4];

			for (int c = 0; c < 4; c++)
			{
				for (int i = 0; i < 4; i++)
				{
					rectDirections[i, c] = new Rectangle(i * 64, c * 64, 64, 64);
				}
			}
		}
	}
}
