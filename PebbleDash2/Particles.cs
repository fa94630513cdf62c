/*
 * A particle system component. AddParticle gives each particle a random lifetime between the
 * minimum and maximum set at construction. Update ages each particle by elapsed seconds, adds
 * acceleration into velocity and velocity into position, bounces it off a floor Y, and drops the
 * expired ones. Draw renders each particle at its world position minus the camera offset, fading
 * its alpha in step with its remaining lifetime.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PebbleDash2
{
    public class Particles : DrawableGameComponent
    {
        #region Particle Class
        /// <summary>
        /// Stores the required information to update and display a single particle within the particle system
        /// </summary>
        private class Particle
        {
            public Vector2 pos;
            public Vector2 velocity;
            public Vector2 acceleration;
            public float stopPos;
            public float lifeTime;
            public float startLifeTime;
        }
        #endregion

        private List<Particle> particles = new List<Particle>();
        /// <summary>
        /// Expired particles are gathered here during the update loop and removed afterwards, so
        /// the main list is not changed while it is being indexed.
        /// </summary>
        private List<Particle> particlesToRemove = new List<Particle>();

        private float minLife;
        private float maxLife;

        private SpriteBatch spriteBatch;
        private Texture2D tex;
        
        private Camera camera;

        private Random random = new Random();

        public Particles(Game game, Camera cam, Texture2D texParticle, float minLifeTime, float maxLifeTime)
            : base(game)
        {
            camera = cam;
            DrawOrder = ZOrder.Particles;
            tex = texParticle;
            minLife = minLifeTime;
            maxLife = maxLifeTime;
        }

        public override void Initialize()
        {
            particles.Clear();
            spriteBatch = new SpriteBatch(Game.GraphicsDevice);
            base.Initialize();
        }

        public void AddParticle(Vector2 pos, Vector2 velocity, Vector2 acceleration, GameTime gameTime, float stopPos)
        {
            Particle particle = new Particle();
            particle.pos = pos;
            particle.velocity = velocity;
            particle.acceleration = acceleration;
            particle.stopPos = stopPos;
            // With min 0.5, max 1.5 and NextDouble returning 0.25, the lifetime is 0.75 seconds;
            // startLifeTime keeps that value for the fade ratio.
            particle.startLifeTime = particle.lifeTime = minLife + (float)random.NextDouble() * (maxLife - minLife);
            particles.Add(particle);
        }

        public override void Update(GameTime gameTime)
        {
            for (int i = 0; i < particles.Count; i++)
            {
                Particle particle = particles[i];
                float time = (float)gameTime.ElapsedGameTime.TotalSeconds;
                particle.lifeTime -= time;
                // An expired particle skips its movement step and is removed after the loop.
                if (particle.lifeTime <= 0.0f)
                {
                    particlesToRemove.Add(particle);
                    continue;
                }

                particle.velocity += particle.acceleration * time;
                
                // Uses the position from the previous update: a particle found below stopPos
                // (greater Y) is snapped back to it and given an upward speed of a quarter of its
                // Y acceleration, so acceleration.Y 400 gives velocity.Y -100.
                if (particle.pos.Y > particle.stopPos)
                {
                    particle.velocity.Y = -0.25f * particle.acceleration.Y;
                    particle.pos.Y = particle.stopPos;
                }
                
                particle.pos += particle.velocity * time;
            }

            if (particlesToRemove.Count > 0)
            {
                foreach (Particle particle in particlesToRemove)
                {
                    particles.Remove(particle);
                }
                particlesToRemove.Clear();
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            int camX = camera.GetX(), camY = camera.GetY();

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred,
                SaveStateMode.SaveState);

            foreach (Particle particle in particles)
            {
                // Fraction of lifetime left, used as alpha; 0.3 s left of 1.2 s gives 0.25.
                float beta = particle.lifeTime / particle.startLifeTime;
                Vector2 pos = Vector2.Zero;
                // Converts world coordinates to screen coordinates by subtracting the camera
                // position.
                pos.X = particle.pos.X - camX;
                pos.Y = particle.pos.Y - camY;
                spriteBatch.Draw(tex, pos, new Color(1.0f, 1.0f, 1.0f, beta));
            }

            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
