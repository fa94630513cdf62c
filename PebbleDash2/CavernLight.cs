/*
 * Darkens a cavern level by multiplying the drawn scene with a light map that follows a target.
 * DrawLight builds that map off screen. It clears a screen-sized render target to near black, adds
 * the light texture around the target's screen position, restores the previous render target and
 * keeps the result as a texture. Draw then lays that texture over the whole screen with a
 * multiplying blend. DrawLight must therefore run before Draw in each frame, so that texRender
 * holds a map.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace PebbleDash2
{
    public class CavernLight : DrawableGameComponent
    {
        /// <summary>
        /// Added to the target's location so that the light sits 32 pixels right of and below it.
        /// </summary>
        private const int HalfPlayerWidth = 32;
        private const int HalfPlayerHeight = 32;

        private SpriteBatch spriteBatch;
        private Texture2D texLight;
        private Camera.ICameraTarget target;
        private Camera camera;
        private Texture2D texRender;
        private RenderTarget2D rt;
        private int halfWidth;
        private int halfHeight;
        /// <summary>
        /// Alpha of the light draw. Under additive blending a larger value adds more light to the
        /// map.
        /// </summary>
        private byte darknessLevel;

        public CavernLight(Game game, Texture2D tex, Camera.ICameraTarget lightSourceTarget, Camera cam, byte howDark) : base(game)
        {
            target = lightSourceTarget;
            camera = cam;
            texLight = tex;
            darknessLevel = howDark;
        }

        public override void Initialize()
        {
            rt = new RenderTarget2D(Game.GraphicsDevice, Game1.ScreenWidth, Game1.ScreenHeight, 1, SurfaceFormat.Color);
            halfWidth = texLight.Width / 2;
            halfHeight = texLight.Height / 2;

            spriteBatch = new SpriteBatch(Game.GraphicsDevice);

            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public void DrawLight()
        {
            // The current target is saved so that drawing into rt doesn't lose where later drawing
            // should go.
            RenderTarget tempRT = Game.GraphicsDevice.GetRenderTarget(0);
            Game.GraphicsDevice.SetRenderTarget(0, rt);
            // Unlit areas keep this dark grey, so after the multiply the scene there is scaled to
            // about 6 percent rather than to black.
            Game.GraphicsDevice.Clear(new Color(15, 15, 15));

            // Example: target X 400, camera X 100 and a 512-wide light give 400 - 100 - 256 + 32 =
            // 76, so the light's centre lands at 332.
            float x = target.GetLocationX() - camera.GetX() - halfWidth + HalfPlayerWidth;
            float y = target.GetLocationY() - camera.GetY() - halfHeight + HalfPlayerHeight;

            spriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Immediate, SaveStateMode.SaveState);
            spriteBatch.Draw(texLight, new Vector2(x, y), new Color(255, 255, 255, darknessLevel));
            spriteBatch.End();

            Game.GraphicsDevice.SetRenderTarget(0, tempRT as RenderTarget2D);
            // Taken after rt is unset, since its texture holds the drawn contents only once it is
            // no longer the active target.
            texRender = rt.GetTexture();
        }

        public override void Draw(GameTime gameTime)
        {
            // Immediate mode applies states at Begin, so the blend states set after it are the
            // ones this draw uses.
            spriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Immediate, SaveStateMode.SaveState);
            // DestinationColor times source and nothing of the destination: the scene is
            // multiplied by the light, so lit areas keep it and dark areas darken it.
            Game.GraphicsDevice.RenderState.SourceBlend = Blend.DestinationColor;
            Game.GraphicsDevice.RenderState.DestinationBlend = Blend.Zero;
            spriteBatch.Draw(texRender, Vector2.Zero, new Color(255, 255, 255, 245));
            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
