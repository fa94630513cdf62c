/*
 * A falling item keeps its grid cell in x and y, plus pixel offsets that UpdateOffsets eases
 * toward zero, so the item slides visually into its cell.
 */
using Microsoft.Xna.Framework;

namespace PebbleDash2
{
    public class FallingObject
    {
        public const int FramesBeforePushed = 5;
        public const double BoulderPushedTime = 300.0 / 1000.0;
        public const double MillisecondsPerTile = 200.0;
        /// <summary>
        /// This is in pixels per millisecond: a frame of about 16.7 ms moves an offset about 5.3
        /// pixels.
        /// </summary>
        public const double BoulderMovementPerMilliSecond = 0.32;

        public int x;
        public int y;
        public bool isFalling;
        public bool isBoulder;
        public float offsetX;
        public float offsetY;

        public FallingObject(int startX, int startY)
        {
            x = startX;
            y = startY;
        }

        public void UpdateOffsets(double elapsedMilliseconds)
        {
            float move = (float)(BoulderMovementPerMilliSecond * elapsedMilliseconds);

            // Each axis moves toward zero and is clamped so it never overshoots. For example, an
            // offsetX of -10 with a move of 5.3 becomes -4.7, then 0 on the next call; an offset
            // of zero stays unchanged.
            if (offsetX < 0)
            {
                offsetX += move;
                if (offsetX > 0)
                    offsetX = 0;
            }
            else if (offsetX > 0)
            {
                offsetX -= move;
                if (offsetX < 0)
                    offsetX = 0;
            }

            if (offsetY < 0)
            {
                offsetY += move;
                if (offsetY > 0)
                    offsetY = 0;
            }
            else if (offsetY > 0)
            {
                offsetY -= move;
                if (offsetY < 0)
                    offsetY = 0;
            }
        }
    }
}
