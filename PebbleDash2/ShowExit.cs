/*
 * Animates a 3D model, one mesh per letter, rising into place, bobbing, then flying off upward,
 * after which the component removes itself. Initialize gives each mesh its lighting, camera and
 * projection. It also gives each letter a start at Y -30, a spacing along X, a small random spin
 * and a slightly random upward acceleration. Update moves every letter by acceleration and
 * velocity, steps it through Enter, Wait, Exit and Dead, and rebuilds its world matrix. Draw just
 * draws the meshes with those effects.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace PebbleDash2
{
    public class ShowExit : DrawableGameComponent
    {
        /// <summary>
        /// X distance between letters. Letter i starts at -14 + 7i, so five meshes would span -14
        /// to 14.
        /// </summary>
        private const float LetterSpacing = 7f;
        /// <summary>
        /// Milliseconds a letter bobs after first passing Y 0, before it leaves.
        /// </summary>
        private const float LetterLifeTime = 2000f;
        /// <summary>
        /// Upward acceleration per squared millisecond. From rest it covers 30 units in about 866
        /// ms.
        /// </summary>
        private const float InitialAcceleration = 0.00008f;

        private struct Letter
        {
            public Vector3 position;
            public Vector3 velocity;
            public Vector3 acceleration;
            public float rotationSpeed;
            public float rotation;
            /// <summary>
            /// Each letter drives its own mesh's effect, so setting World moves only that letter.
            /// </summary>
            public BasicEffect effect;
            public State state;
            public float exitTime;
        }

        private enum State
        {
            Enter,
            Wait,
            Exit,
            Dead
        }

        private Model exitModel;
        private int numLetters;
        private Letter[] letters;
        Random random = new Random();

        public ShowExit(Game game, Model exit)
            : base(game)
        {
            DrawOrder = ZOrder.HUD;
            exitModel = exit;
        }

        public override void Initialize()
        {
            // The width is taken as a float, so 1280 by 720 gives 1.78, times 1.2.
            Matrix projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(25.0f), (float)Game.GraphicsDevice.Viewport.Width / Game.GraphicsDevice.Viewport.Height * 1.2f, 1.0f, 150.0f);
            // Camera 135 units out on Z, looking at the origin, so letters at Z 0 lie inside the 1
            // to 150 clip range.
            Matrix view = Matrix.CreateLookAt(new Vector3(0, 0, 135), Vector3.Zero, Vector3.Up);

            numLetters = exitModel.Meshes.Count;
            letters = new Letter[numLetters];

            // One letter per mesh, indexed in the order the meshes appear in the model.
            for (int i = 0; i != numLetters; i++)
            {
                letters[i].effect = exitModel.Meshes[i].Effects[0] as BasicEffect;
                letters[i].effect.AmbientLightColor = new Vector3(0.5f, 0.5f, 0.5f);
                letters[i].effect.DirectionalLight0.DiffuseColor = new Vector3(0.9f, 0.7f, 0.9f);
                letters[i].effect.DirectionalLight0.Direction = new Vector3(0f, 0f, -5f);
                letters[i].effect.DirectionalLight0.SpecularColor = new Vector3(0.5f, 0.5f, 0.5f);
                letters[i].effect.DirectionalLight0.Enabled = true;
                letters[i].effect.LightingEnabled = true;
                letters[i].effect.PreferPerPixelLighting = true;
                letters[i].effect.View = view;
                letters[i].effect.Projection = projection;

                // Random spin between -0.0025 and 0.0025 radians per millisecond.
                letters[i].rotationSpeed = ((float)random.NextDouble() - 0.5f) / 200;
                letters[i].velocity = Vector3.Zero;
                // Jitter of up to 0.0000025 either way on the acceleration makes the letters
                // arrive at slightly different times.
                letters[i].acceleration = new Vector3(0,  InitialAcceleration + (float)((random.NextDouble() - 0.5) * 0.000005),0);
                letters[i].position = new Vector3(-14f + (i * LetterSpacing), -30f, 0);
                letters[i].state = State.Enter;
                letters[i].effect.World = Matrix.CreateRotationY(letters[i].rotation) * Matrix.CreateTranslation(letters[i].position);
            }
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            float totalTime = (float)gameTime.TotalGameTime.TotalMilliseconds;
            int deadLetters = 0;
            for (int index = 0; index != numLetters; index++)
            {
                // Wrapped to between -pi and pi so the angle stays small over a long run.
                letters[index].rotation += letters[index].rotationSpeed * elapsedTime;
                letters[index].rotation = MathHelper.WrapAngle(letters[index].rotation);
                // Velocity and position are stepped per elapsed millisecond, so speed follows real
                // time rather than frame count.
                letters[index].velocity += letters[index].acceleration * elapsedTime;
                letters[index].position += letters[index].velocity * elapsedTime;

                switch (letters[index].state)
                {
                    case State.Enter:
                        // A letter enters Wait in the first frame it passes Y 0, and its leave
                        // time is counted from then.
                        if (letters[index].position.Y > 0)
                        {
                            letters[index].state = State.Wait;
                            letters[index].exitTime = totalTime + LetterLifeTime;
                        }
                        break;
                    case State.Wait:
                        // Above 0 while still pushed up, the push flips and doubles; below 0 while
                        // pulled down, it flips again. Example: 0.00008 becomes -0.00016, then
                        // 0.00032, then -0.00064 clamped to -0.0004, so the letter swings about Y
                        // 0 under a pull that grows up to that cap.
                        if (letters[index].position.Y > 0 && letters[index].acceleration.Y > 0)
                        {
                            letters[index].acceleration.Y *= -2f;
                        }
                        else if (letters[index].position.Y < 0 && letters[index].acceleration.Y < 0)
                        {
                            letters[index].acceleration.Y *= -2f;
                        }
                        letters[index].acceleration.Y = MathHelper.Clamp(letters[index].acceleration.Y, -0.0004f, 0.0004f);
                        // At leave time a fresh upward acceleration and five times the spin send
                        // the letter off the top.
                        if (letters[index].exitTime < totalTime)
                        {
                            letters[index].acceleration = new Vector3(0, InitialAcceleration + (float)((random.NextDouble() - 0.5) * 0.000005), 0);
                            letters[index].rotationSpeed *= 5f;
                            letters[index].state = State.Exit;
                        }
                        break;
                    case State.Exit:
                        // Past Y 30 a letter turns Dead, but it is counted only from the next
                        // frame on.
                        if (letters[index].position.Y > 30f)
                        {
                            letters[index].state = State.Dead;
                        }
                        break;
                    case State.Dead:
                        deadLetters++;
                        break;
                }

                letters[index].effect.World = Matrix.CreateRotationY(letters[index].rotation) *
                                 Matrix.CreateTranslation(letters[index].position);
            }
            // The component goes once every letter is Dead, one frame after the last letter passes
            // Y 30.
            if (deadLetters == numLetters)
            {
                Game.Components.Remove(this);
                Dispose();
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // Dead letters are still drawn, by then above Y 30.
            foreach (ModelMesh mesh in exitModel.Meshes)
            {
                mesh.Draw();
            }

            base.Draw(gameTime);
        }
    }
}
