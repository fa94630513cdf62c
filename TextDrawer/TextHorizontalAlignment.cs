/*
 * Ways to align text horizontally: left, right or centred.
 */
namespace TextDrawer
{
    public enum TextHorizontalAlignment
    {
        Left,
        Right,
        Center
    }
}
