/*
 * Animates a tile being cleared away as a self-timed drawable component. Initialize picks the
 * lifetime in milliseconds, and for gems, keys and the player also a scaling origin, from the tile
 * type. Each Update counts the lifetime down and turns the remaining fraction into either a
 * cropped source rectangle (dirt) or a scale (gem, key, player); Draw renders that result shifted
 * by the camera. When the lifetime runs out, the piece can write Space into a supplied grid at its
 * tile and then disposes itself.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PebbleDash2
{
	public class ClearedPiece : DrawableGameComponent
	{
		private const double DirtLifeTime = 200;
		private const double GemLifeTime = 200;
		private const double PlayerLifeTime = 500;

		private SpriteBatch spriteBatch;
		private Texture2D tileTex;
		/// <summary>
		/// have a source rect and a modified source rect so can shrink/grow by changing src rect
		/// </summary>
		private Rectangle tileSrcRect;
		/// <summary>
		/// Full source rectangle as passed in; Update rebuilds tileSrcRect from this every frame
		/// instead of shrinking the previous result.
		/// </summary>
		private readonly Rectangle tileRectStart;
		private TileType piece;
		private double lifeTime;
		private float x;
		private float y;
		/// <summary>
		/// for scaling gems
		/// 0 to 1
		/// </summary>
		private float scale;
		private float tileOffsetX;
		private float tileOffsetY;
		private Vector2 origin;
		private Direction dir;
		private Camera camera;

		/// <summary>
		/// set this to zero when ready to finish
		/// </summary>
		byte[,] itemToClear;

		public int TileX
		{
			// The constructor stores tileX * TileSize and x never changes, so this gives back the
			// original tile column.
			get { return (int)(x / Level.TileSize); }
		}
		public int TileY
		{
			get { return (int)(y / Level.TileSize); }
		}

		public ClearedPiece(Game game, Camera cam, Texture2D tileset, int tileX, int tileY, byte tilePiece,
			Direction direction, Rectangle tileLoc) : this(game, cam, tileset, tileX, tileY, tilePiece, direction, tileLoc, null)
		{
		}

		/// <summary>
		/// When toClear is non-null, that grid cell at (tileX, tileY) is set to Space once the
		/// animation ends.
		/// </summary>
		public ClearedPiece(Game game, Camera cam, Texture2D tileset, int tileX, int tileY, byte tilePiece,
			Direction direction, Rectangle tileLoc, byte[,] toClear) : base(game)
		{
			x = tileX * Level.TileSize;
			y = tileY * Level.TileSize;
			tileTex = tileset;
			piece = (TileType)tilePiece;
			dir = direction;
			tileRectStart = tileSrcRect = tileLoc;
			camera = cam;
			itemToClear = toClear;

			DrawOrder = ZOrder.ClearedPiece;
		}

		/// <summary>
		/// setup sprite batch and other stuff
		/// </summary>
		public override void Initialize()
		{
			spriteBatch = new SpriteBatch(Game.GraphicsDevice);
			// Wall and Boulder leave lifeTime at 0, so the first Update takes it below zero and
			// the piece disposes at once without drawing anything.
			switch (piece)
			{
				case (TileType.DirtClearing):
				case (TileType.Dirt):
					lifeTime = DirtLifeTime;

					break;
				case (TileType.Gem):
				case (TileType.Key):
					lifeTime = GemLifeTime;
					// Drawing scales about this origin, so gems and keys shrink toward the middle
					// of a 64-pixel tile; the player uses (32, 64) and shrinks toward its bottom
					// edge.
					origin = new Vector2(32, 32);
					break;
				case (TileType.Player):
					lifeTime = PlayerLifeTime;
					origin = new Vector2(32, 64);
					break;
				case (TileType.Wall):
					break;
				case (TileType.Boulder):
					break;
			}
			base.Initialize();
		}

		public override void Update(GameTime gameTime)
		{
			lifeTime -= gameTime.ElapsedGameTime.TotalMilliseconds;
			float percentage;
			switch (piece)
			{
				case (TileType.DirtClearing):
				case (TileType.Dirt):
					// The fraction runs from 1 down to 0; with 100 ms of 200 left and a 64-pixel
					// tile, 32 rows or columns remain.
					percentage = (float)(lifeTime / DirtLifeTime);

					switch (dir)
					{
						// Up keeps the top rows, so the tile empties from the bottom upward; Left
						// does the same with the left columns.
						case (Direction.Up):
							percentage *= tileRectStart.Height;
							tileSrcRect = new Rectangle(tileRectStart.X, tileRectStart.Y, tileRectStart.Width, (int)percentage);
							break;
						case (Direction.Down):
							percentage *= tileRectStart.Height;
							// With 32 rows left, the offset is 64 - 32 + 1 = 33, so the source
							// starts 33 rows in. Draw adds the same offset to the screen position,
							// so the remaining strip stays where it sat inside the tile.
							tileOffsetY = tileRectStart.Height - percentage + 1; // round it up? make sure gone
							tileSrcRect = new Rectangle(tileRectStart.X, tileRectStart.Y + (int)tileOffsetY, tileRectStart.Width, (int)percentage);
							break;
						case (Direction.Left):
							percentage *= tileRectStart.Width;
							tileSrcRect = new Rectangle(tileRectStart.X, tileRectStart.Y, (int)percentage, tileRectStart.Height);
							break;
						case (Direction.Right):
							percentage *= tileRectStart.Width;
							tileOffsetX = tileRectStart.Width - percentage + 1; // round it up? make sure gone
							tileSrcRect = new Rectangle(tileRectStart.X + (int)tileOffsetX, tileRectStart.Y, (int)percentage, tileRectStart.Height);
							break;
					}

					break;
				case (TileType.Gem):
				case (TileType.Key):
					scale = (float)(lifeTime / GemLifeTime);
					break;
				case (TileType.Player):
					scale = (float)(lifeTime / PlayerLifeTime);
					break;
				case (TileType.Wall):
					break;
				case (TileType.Boulder):
					break;

			}

			if (lifeTime <= 0)
			{
				// TileX and TileY come from the unchanged start position, so this always clears
				// the cell the piece began in.
				if(itemToClear != null)
					itemToClear[TileX, TileY] = (byte)TileType.Space;
				Dispose();
			}

			base.Update(gameTime);
		}

		public override void Draw(GameTime gameTime)
		{
			spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
			switch (piece)
			{
				case (TileType.DirtClearing):
				case (TileType.Dirt):
					// tileOffsetX and tileOffsetY stay zero except for the Right and Down cases.
					spriteBatch.Draw(tileTex, new Vector2(x + tileOffsetX - camera.GetX(), y + tileOffsetY - camera.GetY()), tileSrcRect, Color.White);
					break;
				case (TileType.Gem):
				case (TileType.Key):
				case (TileType.Player):
					// The origin is added to the position because drawing with an origin places
					// that point at the position; at scale 1 the tile's top-left corner therefore
					// lands on x, y.
					spriteBatch.Draw(tileTex, new Vector2(x + origin.X - camera.GetX(), y + origin.Y - camera.GetY()), tileSrcRect, Color.White,
								0.0f, origin, scale, SpriteEffects.None, 0.0f);
					break;
				case (TileType.Wall):
					break;
				case (TileType.Boulder):
					break;
			}
			spriteBatch.End();
			base.Draw(gameTime);
		}

	}
}
