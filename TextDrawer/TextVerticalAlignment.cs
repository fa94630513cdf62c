/*
 * Ways to align text vertically: top, bottom or centred.
 */
namespace TextDrawer
{
    public enum TextVerticalAlignment
    {
        Top,
        Bottom,
        Center
    }
}
