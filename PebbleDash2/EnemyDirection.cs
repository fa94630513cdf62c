/*
 * Enemy directions listed clockwise from Up, plus None.
 */
namespace PebbleDash2
{
    public enum EnemyDirection
    {
        Up,
        Right,
        Down,
        Left,
        None
    }
}
