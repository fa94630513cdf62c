/*
 * Tests one pad button with a caller-given tolerance: the eight thumbstick directions compare the
 * matching stick axis against it, and every other button is left to GamePadState.IsButtonDown.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace pebbledashCommonLib
{
    /// <summary>
    /// Lets a thumbstick direction count as a held button once the stick is past a tolerance.
    /// </summary>
    public static class GamePadStateExtensions
    {
        public static bool IsButtonDown(this GamePadState state, Buttons button, float tolerance)
        {
            Vector2 left = state.ThumbSticks.Left;
            Vector2 right = state.ThumbSticks.Right;

            switch (button)
            {
                case Buttons.LeftThumbstickUp:
                    // Y is positive upward and the test is strict: with tolerance 0.5, Y = 0.6
                    // counts as up and Y = 0.5 does not.
                    return left.Y > tolerance;
                case Buttons.LeftThumbstickDown:
                    return left.Y < -tolerance;
                case Buttons.LeftThumbstickLeft:
                    return left.X < -tolerance;
                case Buttons.LeftThumbstickRight:
                    return left.X > tolerance;
                case Buttons.RightThumbstickUp:
                    return right.Y > tolerance;
                case Buttons.RightThumbstickDown:
                    return right.Y < -tolerance;
                case Buttons.RightThumbstickLeft:
                    return right.X < -tolerance;
                case Buttons.RightThumbstickRight:
                    return right.X > tolerance;
            }
            // The tolerance plays no part for d-pad and face buttons.
            return state.IsButtonDown(button);
        }
    }
}
