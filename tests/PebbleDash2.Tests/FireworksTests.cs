/*
 * Checks the fireworks component by drawing one frame at a time and reading back the texture of
 * the last SpriteBatch draw, then asserting where pixels of a given colour lie. The constructor
 * builds each test's own game and component, so every test starts with an empty pool of fireworks.
 * The tests add fireworks, advance frames through Frame, and check first the white rocket trail,
 * then the coloured burst, and last its fade.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace PebbleDash2.Tests
{
    /// <summary>
    /// The fireworks component, read from the pixels that its Draw hands to SpriteBatch.
    /// </summary>
    public class FireworksTests
    {
        /// <summary>
        /// Every bit set, so this matches an opaque white pixel in the read-back data, the colour
        /// of the rocket trail.
        /// </summary>
        private const uint White = uint.MaxValue;
        private readonly Game1 game = Driver.NewGame();
        private readonly Fireworks.Fireworks fireworks;
        /// <summary>
        /// A colour unlike white and yellow, so burst pixels can be told apart from trails and from
        /// the other fireworks.
        /// </summary>
        private readonly Color green = new Color(10, 200, 30);

        public FireworksTests()
        {
            game.Tick();
            fireworks = new Fireworks.Fireworks(game, game.Content.Load<Effect>("fade"));
            fireworks.Initialize();
        }

        /// <summary>
        /// One frame as the title screen draws it; returns the (x, y) of each pixel of the colour.
        /// </summary>
        private (int x, int y)[] Frame(uint colour)
        {
            // Each call advances the component by 16 ms of game time, so frame counts convert to
            // time: 29 frames cover 464 ms.
            fireworks.DrawPreProcess();
            game.GraphicsDevice.Clear(Color.Black);
            fireworks.Draw(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16)));
            // The last recorded draw of the frame is taken to be the fireworks buffer.
            Texture2D drawn = game.GraphicsDevice.FrameDraws.Last().Texture;
            uint[] pixels = new uint[drawn.Width * drawn.Height];
            drawn.GetData(pixels);
            // An index maps to (x, y) with a row width of 384, the buffer width. For example,
            // index 1000 gives (232, 2).
            return Enumerable.Range(0, pixels.Length).Where(i => pixels[i] == colour).Select(i => (i % 384, i / 384)).ToArray();
        }

        [Fact]
        public void ARocketRisesFromTheGroundToItsBurstRow()
        {
            fireworks.AddFirework(100, 101, green);
            // Collects the white pixels of 29 successive frames, one array per frame.
            var trail = Enumerable.Range(0, 29).Select(i => Frame(White)).ToArray();

            Assert.All(trail.SelectMany(p => p), p => Assert.InRange(p.x, 100, 101));
            // In the first five frames the trail is still low in the 256-row buffer.
            Assert.InRange(trail.Take(5).SelectMany(p => p).Min(p => p.y), 220, 255);
            // By the last five frames the trail has climbed to within about 30 rows of row 101.
            Assert.InRange(trail.Skip(24).SelectMany(p => p).Min(p => p.y), 101, 130);
            Assert.Empty(Frame(green.PackedValue));
        }

        [Fact]
        public void ItBurstsIntoUpTo200ParticlesOfItsColourThatFallAndFadeOut()
        {
            fireworks.AddFirework(100, 101, green);
            // These frames run the rocket to its burst before the first frame that is sampled for
            // green.
            for (int i = 0; i < 31; i++)
                Frame(White);
            var burst = Frame(green.PackedValue);
            Assert.NotEmpty(burst);
            // Just after the burst, every particle lies within 3 pixels of (100, 101) on both
            // axes.
            Assert.All(burst, p => Assert.True(Math.Abs(p.x - 100) <= 3 && Math.Abs(p.y - 101) <= 3));

            for (int i = 0; i < 60; i++)
                Frame(White);
            var later = Frame(green.PackedValue);
            // The upper bound of 200 matches the particle limit named by the test.
            Assert.InRange(later.Length, 40, 200);
            // The mean row has grown by more than 5, so the particles have fallen.
            Assert.True(later.Average(p => p.y) > burst.Average(p => p.y) + 5);
            // The particles have also spread sideways by more than 10 pixels.
            Assert.True(later.Max(p => Math.Abs(p.x - 100)) > 10);

            for (int i = 0; i < 150; i++)
                Frame(White);
            Assert.Empty(Frame(green.PackedValue));
        }

        [Fact]
        public void ABusyPoolLeavesLaterFireworksNoParticles()
        {
            for (int i = 0; i < 10; i++)
                fireworks.AddFirework(20 + i * 30, 200, Color.Yellow);
            fireworks.AddFirework(100, 240, green);
            Assert.All(Enumerable.Range(0, 40), i => Assert.Empty(Frame(green.PackedValue)));
        }
    }
}
