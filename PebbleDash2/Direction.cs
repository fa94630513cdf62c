/*
 * Names four movement directions, plus None for no movement.
 */
namespace PebbleDash2
{
    public enum Direction
    {
        Down,
        Left,
        Right,
        Up,
        None
    }
}
