/*
 * A struct holds per-direction repeat timers and button-release flags for input handling.
 */
using Microsoft.Xna.Framework;

namespace PebbleDash2
{
    public struct MoveTimers
    {
        public const double MoveTimeWait = 300;

        public double MoveLeft;
        public double MoveRight;
        public double MoveUp;
        public double MoveDown;
        public double Paused;
        public double BuyGame;

        public bool WaitOnReleaseAdvance;
        public bool WaitOnReleaseBack;

        public bool RotateLeftPressed;
        public bool RotateRightPressed;

        /// <summary>
        /// Reset is private and leaves MoveUp and BuyGame unchanged.
        /// </summary>
        void Reset()
        {
            MoveLeft = 0;
            MoveRight = 0;
            MoveDown = 0;
            Paused = 0.0;

            WaitOnReleaseAdvance = false;
            WaitOnReleaseBack = false;

            RotateLeftPressed = false;
            RotateRightPressed = false;
        }
    }    
}
