using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Fireworks
{
    /// <summary>
    /// DrawableGameComponent-derived class to represent 2D fireworks rendering and computing component
    /// </summary>
    public class Fireworks : DrawableGameComponent
    {

        /// <summary>
        /// Application-wide constants for axis/XY callibration
        /// </summary>
        const uint m_nAppX = 384;
        const uint m_nAppY = 256;
        /// <summary>
        /// Rockets start at this row, near the bottom of the 256-row grid.
        /// </summary>
        const uint m_nAppYOffGround = 251;
        const uint m_centerX = (m_nAppX / 2);
        const uint m_centerY = (m_nAppY / 2);
        const uint pixls = m_nAppX * m_nAppY;
        const uint pixls2 = m_nAppX * (m_nAppY - 4);
        /// <summary>
        /// This is a fixed pool. A firework only claims slots whose bit_f is 0, so when the pool is
        /// busy, new fireworks get fewer particles.
        /// </summary>
        const int particles = 2000;
        const int numTex = 2;
        /// Declaration of XNA Texture/rendering class instance declarations, including texture resolver and rendertarget
        /// fade effect HLSL shader
        private ResolveTexture2D texResolve;
        private RenderTarget2D renderTarget;
        private Effect fadeEffect;

        /// <summary>
        /// Initialization of bitmap and pixel data structures that track particle states against the behaviors
        /// (physics) modelled over time.
        /// </summary>

        double[] particle_px;
        double[] particle_py;
        double[] particle_velocityX;
        double[] particle_velocityY;
        uint[] bit_sx;
        uint[] bit_sy;
        uint[] bit_l;
        uint[] bit_f;
        uint[] bit_p;
        uint[] bit_c;
        private Texture2D[] tex;
        private int curTex = 0;
        /// <summary>
        /// Global RNG for particle simulation
        /// </summary>

        Random rand = new Random();
        private uint[] pix0;
        private SpriteBatch spriteBatch;
        /// <summary>
        /// This is the most particles one firework takes. For example, 2000 / 200 means ten full
        /// fireworks can be alive at once.
        /// </summary>
        private uint bit_max = 200;

        /// <summary>
        /// Constructor and initialization method for DrawableGameComponent-derived sibling class.
        /// </summary>
        /// <param name="game"></param>
        /// <param name="fade"></param>
        public Fireworks(Game game, Effect fade)
            : base(game)
        {
            fadeEffect = fade;
        }

        /// <summary>
        /// Initialization method specifically geared to instantiate/initialize data structures supporting 
        /// particle behaviors.
        /// </summary>
        public override void Initialize()
        {
            particle_px = new double[particles];
            particle_py = new double[particles];
            particle_velocityX = new double[particles];
            particle_velocityY = new double[particles];
            bit_sx = new uint[particles];
            bit_sy = new uint[particles];
            bit_l = new uint[particles];
            bit_f = new uint[particles];
            bit_p = new uint[particles];
            bit_c = new uint[particles];

            // base.Initialize triggers LoadContent, so the arrays exist before the pixel buffer is
            // filled.
            base.Initialize();
        }

        /// <summary>
        /// Launches up to bit_max free particles as a rocket from the ground below x, bursting at y with the given color.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="color"></param>
        private void AddFireworkInternal(int x, int y, uint color)
        {
            uint count = 0;
            // Only free slots are taken. If fewer than bit_max are free, the firework is smaller.
            // If none are free, nothing is added.
            for (int i = 0; i < particles; i++)
                if (bit_f[i] == 0)
                {
                    // Every particle of one firework starts at the burst point (x, y). The rocket
                    // trail is tracked separately in bit_sx and bit_sy.
                    particle_px[i] = x; particle_py[i] = y;
                    double angle = rand.NextDouble() * 6.28;
                    // The speed is below 1 pixel per frame, in a random direction. This spreads
                    // the burst evenly as a disc.
                    double magnitude = rand.NextDouble();
                    particle_velocityX[i] = Math.Sin(angle) * magnitude;
                    particle_velocityY[i] = Math.Cos(angle) * magnitude;
                    // The lifetime is between 100 and 199 frames.
                    bit_l[i] = (uint)(rand.NextDouble() * 100) + 100;
                    // This gives 0, 1 or 2. A value of 0, about one particle in three, marks a
                    // white sparkling particle.
                    bit_p[i] = (uint)(rand.NextDouble() * 3);
                    bit_c[i] = color;
                    bit_sx[i] = (uint)x; bit_sy[i] = m_nAppYOffGround;
                    // The slot starts in the rising state. It switches to burst once the rocket
                    // reaches y.
                    bit_f[i] = 2;

                    count++;
                    if (count == bit_max)
                        break;
                }
        }

        /// <summary>
        /// Overloaded methods with similar behaviors, but slightly different parameters. These conditional compound
        /// methods deal exclusively with adding fireworks to the simulation.
        /// </summary>
        public void AddFirework(int x, int y)
        {
            uint r = (uint)(rand.NextDouble() * 256.0);
            uint g = (uint)(rand.NextDouble() * 256.0);
            uint b = (uint)(rand.NextDouble() * 256.0);
            // Alpha is forced to 255 in the top byte, with red, green and blue below it, to match
            // the Color packed layout.
            uint color = (uint)((r << 16) | (g << 8) | (b) | (255 << 24));

            this.AddFireworkInternal(x, y, color);
        }

        public void AddFirework()
        {
            // Since y can be any row, a firework near the bottom bursts almost at once.
            this.AddFirework(rand.Next(0, (int)m_nAppX), rand.Next(0, (int)m_nAppY));
        }

        public void AddFirework(int x, int y, Color color)
        {
            this.AddFireworkInternal(x, y, color.PackedValue);
        }

        /// <summary>
        /// Creates the sprite batch, textures, render target and pixel buffer used for drawing
        /// </summary>
        protected override void LoadContent()
        {
            // defines "canvas" resource of given resolution by which fireworks will be drawn upon (degree of resolution)
            this.spriteBatch = new SpriteBatch(this.GraphicsDevice);
            // manage textures; in this case we will fence two textures to avoid tearing from concurrent writing
            tex = new Texture2D[numTex];
            // iterate and instantiate ("new" denotes dynamic allocation/method instantiation for "handle")
            for (int i = 0; i < numTex; i++)
                tex[i] = new Texture2D(GraphicsDevice, (int)m_nAppX, (int)m_nAppY, 1, TextureUsage.Linear, SurfaceFormat.Color);
            // resolve texture of the same resolution
            texResolve = new ResolveTexture2D(GraphicsDevice, (int)m_nAppX, (int)m_nAppY, 1, SurfaceFormat.Color);
            //Instantiate the same for the renderTarget texture for the renderPipeline
            renderTarget = new RenderTarget2D(GraphicsDevice, (int)m_nAppX, (int)m_nAppY, 1, SurfaceFormat.Color);

            //
            // Read in pixel data; in this case painting an entirely black screen
            //
            pix0 = new uint[pixls];
            // The buffer starts black, so the first faded frame has nothing left from earlier
            // memory.
            for (int i = 0; i < pixls; i++)
                pix0[i] = Color.Black.PackedValue;

            // pass parameterless constructor value call to base class' LoadContent() method
            base.LoadContent();
        }

        /// <summary>
        /// XNA Framework method for custom-derived class (Fireworks) to update its own properties based upon the progression
        /// of time in a running game app's process thread
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
            // Don't Update locally; must call base class' method for proper framework operability.
            base.Update(gameTime);
        }

        private void bit_set(uint x, uint y, uint color)
        {
            // This is a row-major index. For example, (10, 2) gives 10 + 2 * 384 = 778. Only the
            // flat index is range-checked, so an x past the row edge lands on the next row.
            uint index = x + y * m_nAppX;

            if (index < pix0.Length)
                pix0[index] = color;

        }

        /// <summary>
        /// Essentially a mini-physics simuliuation collecting multilevel state information of an array of particles 
        /// via temporal mathematics
        /// </summary>
        private void RenderParticles()
        {
            for (int i = 0; i < particles; i++)
            {
                switch (bit_f[i])
                {
                    // if the particle's presence is a member of the "exploded" set
                    case 1:
                        //Add a random downward pull to the particle's vertical velocity, which then allows the particle
                        //to move with a non-linear motion.
                        particle_velocityY[i] += rand.NextDouble() / 50.0;
                        //displacement = velocity * dt (scalar multiplication) and relatively simple kinematics can provide update original position's
                        //values to contain values that equate to a spatially moved particle.
                        particle_px[i] += particle_velocityX[i];
                        particle_py[i] += particle_velocityY[i];
                        bit_l[i]--;

                        //If the particle's life runs out or it leaves the window, it is retired
                        if (bit_l[i] == 0 || particle_px[i] < 0 || particle_py[i] < 0 || particle_px[i] > m_nAppX || particle_py[i] > (m_nAppY - 3))
                        {
                            bit_c[i] = Color.Black.PackedValue;
                            // Setting the state back to 0 makes the slot available to
                            // AddFireworkInternal again.
                            bit_f[i] = 0;
                        }
                        else
                        {
                            // Sparkling particles are drawn white, and only on about half of the frames
                            if (bit_p[i] == 0)
                            {
                                // This value is 0 or 1, so about half the frames skip drawing the
                                // sparkle. That makes it twinkle.
                                if ((uint)(rand.NextDouble() * 2.0) > 0)
                                    continue;
                                bit_set((uint)particle_px[i], (uint)particle_py[i], UInt32.MaxValue);
                            }
                            else
                                bit_set((uint)particle_px[i], (uint)particle_py[i], bit_c[i]);

                        }
                        break;
                    // a rocket rising from the ground until it reaches its burst height
                    case 2:
                        // The rocket rises 5 rows per frame. It is clamped at 0 because an
                        // unsigned subtraction would wrap to a huge row. For example, a burst at y
                        // = 101 takes (251 - 101) / 5 = 30 frames.
                        bit_sy[i] = bit_sy[i] > 5 ? bit_sy[i] - 5 : 0;
                        if (bit_sy[i] <= particle_py[i])
                            bit_f[i] = 1;
                        else
                            if ((int)(rand.NextDouble() * 20.0) == 0)
                            {
                                uint ii = (uint)(rand.NextDouble() * 2.0);
                                uint jj = (uint)(rand.NextDouble() * 5.0);
                                //Update the pixel bitmap based upon the application geometric window and the set pixel territory.
                                this.bit_set(bit_sx[i] + ii, bit_sy[i] + jj, UInt32.MaxValue);
                            }
                        break;
                    default:
                        continue;
                }
            }
        }

        /// <summary>
        /// First part of full draw cycle, runs the current texture through the fade shader into the render target and reads
        /// the faded pixels back into the pixel buffer.
        /// </summary>
        public void DrawPreProcess()
        {
            //Render the current texture through the fade effect into the render target.
            GraphicsDevice.SetRenderTarget(0, renderTarget);
            // The render target is cleared before each pass, so only the faded copy of the texture
            // remains in it.
            GraphicsDevice.Clear(Color.Black);
            this.spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
            fadeEffect.Begin();
            fadeEffect.Techniques[0].Passes[0].Begin();
            this.spriteBatch.Draw(tex[curTex], new Rectangle(0, 0, (int)m_nAppX, (int)m_nAppY), Color.White);
            fadeEffect.Techniques[0].Passes[0].End();
            fadeEffect.End();
            this.spriteBatch.End();

            //Restore the back buffer and read back the faded result
            GraphicsDevice.SetRenderTarget(0, (RenderTarget2D)null);
            // The faded result is read into the pixel buffer, and Draw writes it back into the
            // current texture with the particles drawn over it, so older pixels keep dimming
            // frame after frame.
            // DrawPreProcess has to run before Draw in every frame. Without it, Draw would draw
            // onto pixels that were never faded, and trails would not fade.
            renderTarget.GetTexture().GetData<uint>(pix0);

        }

        /// <summary>
        /// Second portion of draw cycle, draws the faded texture stretched over the screen, then simulates the particles
        /// and writes the pixel buffer back into the texture
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            //
            // SpriteBatch instance-driven 2D hardware accelerated drawing
            //
            this.spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
            // The 384 x 256 buffer is stretched over a 1280 x 720 area with alpha 150. Because of
            // the alpha, earlier screen content partly shows through.
            this.spriteBatch.Draw(tex[curTex], new Rectangle(0, 0, 1280, 720), new Color(255, 255, 255, 150));
            this.spriteBatch.End();

            // XNA does not allow SetData on a texture that is still bound to the device. The
            // texture slot is unbound here before the buffer is written back.
            GraphicsDevice.Textures[0] = null;
            RenderParticles();
            // The buffer is uploaded after RenderParticles, so this frame's particles only appear
            // on screen next frame, after fading once.
            tex[curTex].SetData<uint>(pix0, 0, (int)pixls, SetDataOptions.None);

            base.Draw(gameTime);
        }
    }

}
