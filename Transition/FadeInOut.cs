/*
 * Covers a screen change with a fade. A copy of the last frame is shown while an overlay texture
 * fades in over it; then the copy is dropped and the overlay fades back out, after which the
 * component removes itself. The constructor grabs the back buffer, so the component has to be
 * built while that buffer still holds the frame to keep. Alpha moves by 5 each update, so each
 * half of the fade takes 51 updates.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using PebbleDash2;

namespace Transition
{
    public class FadeInOut : DrawableGameComponent, IDisposable
    {
        /// <summary>
        /// Alpha step per update. 255 is a multiple of 5, so alpha lands exactly on 255 and on 0.
        /// </summary>
        private const byte fadeRate = 5;

        public enum State
        {
            FadeUp,
            FadeDown
        }

        SpriteBatch spriteBatch;
        Texture2D overlay;
        Texture2D background;
        Rectangle overlayRect;
        ContentManager content;

        byte alpha = 0;
        /// <summary>
        /// FadeDown is the phase in which the overlay's alpha rises over the kept frame; in FadeUp
        /// it falls.
        /// </summary>
        State state = State.FadeDown;

        public FadeInOut(Game game)
            : base(game)
        {
            DrawOrder = ZOrder.Transition;

            ResolveTexture2D res = new ResolveTexture2D(game.GraphicsDevice, game.GraphicsDevice.PresentationParameters.BackBufferWidth,
                                                        game.GraphicsDevice.PresentationParameters.BackBufferHeight, 1, SurfaceFormat.Color);

            Game.GraphicsDevice.ResolveBackBuffer(res);
            background = res;

            state = State.FadeDown;
        }

        public override void Initialize()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            content = new ContentManager(Game.Content.ServiceProvider, Game.Content.RootDirectory);
            overlay = Game.Content.Load<Texture2D>("frameInternal");

            overlayRect = new Rectangle(0, 0,
                            Game.GraphicsDevice.PresentationParameters.BackBufferWidth,
                            Game.GraphicsDevice.PresentationParameters.BackBufferHeight);

            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            switch (state)
            {
                case State.FadeDown:
                    // Switches once alpha reaches 255, since one more step would overflow the
                    // byte.
                    if (alpha > (255 - fadeRate))
                        state = State.FadeUp;
                    else
                        alpha += fadeRate;
                    break;
                case State.FadeUp:
                    // Alpha 0 means the overlay has fully faded out.
                    if (alpha < fadeRate)
                    {
                        Game.Components.Remove(this);
                        Dispose();
                    }
                    alpha -= fadeRate;
                    break;
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);
            // The kept frame is drawn only while the overlay fades in; afterwards the overlay
            // fades out over whatever the game draws beneath it.
            if (background != null && state == State.FadeDown)
            {
                spriteBatch.Draw(background, overlayRect, Color.White);
            }
            // White tint with alpha, so the overlay keeps its own colours and only its opacity
            // changes.
            spriteBatch.Draw(overlay, overlayRect, new Color(255, 255, 255, alpha));
            spriteBatch.End();

            base.Draw(gameTime);
        }

        void IDisposable.Dispose()
        {
            content.Unload();
            base.Dispose();
        }
    }
}
