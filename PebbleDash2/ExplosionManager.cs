using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using pebbledashCommonLib;

namespace PebbleDash2
{
	/// <summary>
	/// This is a game component that implements IUpdateable.
	/// </summary>
	public class ExplosionManager : DrawableGameComponent
	{
		/// <summary>
		/// Position is in pixels; time is remaining milliseconds, and 0 marks an explosion not yet
		/// seen by Update.
		/// </summary>
		private class Explosion
		{
			public float x;
			public float y;
			public Rectangle frameRect;
			public double time;

			public Explosion(int startX, int startY)
			{
				x = startX;
				y = startY;
			}
		}

		/* how long to run explosion */
		private const double LifeTime = 200; //0.2 seconds
		/* how long to run explosion for each frame */
		private const double TimePerFrame = 25; // 0.025 seconds

		private static Color colExplosion = Color.White;
		private double lastFrame;
		private List<Explosion> explosions = new List<Explosion>();
		private Texture2D tileSet;
		private SpriteBatch spriteBatch;
		private ContentManager content;
		private Camera camera;

		public ExplosionManager(Game game, Camera cam) : base(game)
		{
			camera = cam;
			DrawOrder = ZOrder.Explosion;
		}


		/// <summary>
		/// Allows the game component to perform any initialization it needs to before starting
		/// to run.  This is where it can query for any required services and load content.
		/// </summary>

		public override void Initialize()
		{
			spriteBatch = new SpriteBatch(Game.GraphicsDevice);
			content = new ContentManager(Game.Content.ServiceProvider, Game.Content.RootDirectory);
			tileSet = content.Load<Texture2D>("tileset");
			lastFrame = 0;

			base.Initialize();
		}

		/// <summary>
		/// add a new explosion to the display
		/// </summary>
		/// <param name="x">x value of where explosion occured</param>
		/// <param name="y">y value of where explosion occured</param>
		public void AddExplosion(int x, int y)
		{
			// Takes tile coordinates and stores pixels, 64 per tile; tile (3, 2) becomes (192,
			// 128).
			explosions.Add(new Explosion(x * Level.TileSize, y * Level.TileSize));
		}

		/// <summary>
		/// Allows the game component to update itself.
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		/// Based on time passed increments frame... scroll through sprite sheet per explosion
		/// Check if time has exceeded life time, then removes any explosions that are finished
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			// Accumulated but read nowhere.
			lastFrame += gameTime.ElapsedGameTime.TotalMilliseconds;

			List<Explosion> toRemove = null;
			// Count is taken once; removals wait until after the loop so indices stay valid while
			// iterating.
			int explosionCount = explosions.Count;
			for (int c = 0; c < explosionCount; c++)
			{
				if (0 == explosions[c].time)
				{
					// just added
					explosions[c].time = LifeTime;
					// First frame only starts the timer, so the first frame does not subtract
					// elapsed time from the lifetime.
					explosions[c].frameRect = new Rectangle(0, 64, 64, 64);
				}
				else
				{
					explosions[c].time -= gameTime.ElapsedGameTime.TotalMilliseconds;
					if (explosions[c].time <= 0)
					{
						if (null == toRemove)
							toRemove = new List<Explosion>();
						toRemove.Add(explosions[c]);
					}
					else
					{
						// 200 ms at 25 ms per frame gives frames 0 to 8; at 110 ms left,
						// (200-110)/25 = 3, so x = 192 on the sheet's second row.
						int frameNum = (int)((LifeTime - explosions[c].time) / TimePerFrame);
						explosions[c].frameRect = new Rectangle(frameNum * 64, 64, 64, 64);
					}
				}
			}

			if (null != toRemove)
			{
				foreach (Explosion remE in toRemove)
				{
					explosions.Remove(remE);
				}
			}

			base.Update(gameTime);
		}

		/// <summary>
		/// Allows the game component to draw itself.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		public override void Draw(GameTime gameTime)
		{
			/// Start batching sprites
			spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);

			/// for each explosion,
			/// if within bounds of the camera
			/// draw the current frame sprite in its location relative to camera view

			Rectangle camBounds = new Rectangle(camera.GetX(), camera.GetY(), Game1.ScreenWidth, Game1.ScreenHeight);
			foreach (Explosion e in explosions)
			{
				// Draws any 64-pixel explosion that is at least partly on screen.
				if (e.x + 64 > camBounds.Left && e.x < camBounds.Right && e.y + 64 > camBounds.Top && e.y < camBounds.Bottom)
					spriteBatch.Draw(tileSet, new Vector2(e.x - camera.GetX(), e.y - camera.GetY()), e.frameRect, colExplosion);
			}

			/// end of batching sprites.
			spriteBatch.End();

			base.Draw(gameTime);
		}
	}
}
