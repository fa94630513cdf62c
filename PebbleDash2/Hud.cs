/*
 * Draws the in-game overlay: a panel image, the number of gems still to collect and a row of key
 * icons. Other code pushes values in through UpdateGems and UpdateKeys, and Draw renders whatever
 * was last stored. Textures and the font come from the HUD's own ContentManager in Initialize, so
 * Initialize must run before the first Draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace PebbleDash2
{
  public class Hud : Microsoft.Xna.Framework.DrawableGameComponent
  {
    SpriteBatch spriteBatch;
    ContentManager content;
    Texture2D texGUI, texKey;
    SpriteFont scoreFont;
    /// <summary>
    /// Holds the gem count already converted to text, so Draw does not format a number every frame.
    /// </summary>
    string strGemsToCollect;
    uint numKeys;

    public Hud(Game game):base(game)
    {
      // Draw order is taken from ZOrder so the overlay is layered relative to the other drawable
      // components.
      DrawOrder = ZOrder.HUD;
    }

    public override void Initialize()
    {
      content = new ContentManager(Game.Content.ServiceProvider, Game.Content.RootDirectory);
      spriteBatch = new SpriteBatch(Game.GraphicsDevice);
      
      texGUI = content.Load<Texture2D>("ui");
      scoreFont = content.Load<SpriteFont>("score");
      texKey = content.Load<Texture2D>("uiKey");

      base.Initialize();
    }

    public void UpdateGems(int gems)
    {
      strGemsToCollect = gems.ToString();
    }

    public void UpdateKeys(uint keys)
    {
      numKeys = keys;
    }

    public override void Update(GameTime gameTime)
    {
      base.Update(gameTime);
    }

    public override void Draw(GameTime gameTime)
    {
      // Additive blending means the panel and icons brighten what is beneath them rather than
      // covering it.
      spriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Deferred, SaveStateMode.SaveState);

      int left = 250;
      spriteBatch.Draw(texGUI, new Vector2(left, 100), Color.White);
      TextDrawer.TextDrawer.DrawText(spriteBatch, scoreFont, strGemsToCollect, new Rectangle(left + 80, 110, 70, 40), TextDrawer.TextHorizontalAlignment.Center, TextDrawer.TextVerticalAlignment.Top, Color.Yellow);

      Vector2 loc = new Vector2();
      loc.Y = 160;
      // Key icons sit side by side 24 pixels apart from x = 280, so the third key (i = 2) is drawn
      // at x = 328, y = 160.
      for (int i = 0; i < numKeys; i++)
      {
        loc.X = left + 30 + ( i *24);
        spriteBatch.Draw(texKey, loc, Color.White);
      }

      spriteBatch.End();

      base.Draw(gameTime);
    }
  }
}
