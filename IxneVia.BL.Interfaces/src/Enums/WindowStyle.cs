/*
 * BOTTOM_MOST aliases BottomMost; both are value 1 and compare equal.
 */
namespace IxneVia.BL.Interfaces.Enums
{
    public enum WindowStyle
    {
        InputPassThrough = 0,
        BottomMost       = 1,
        TOP_MOST         = 2,
        BOTTOM_MOST      = BottomMost
    }
}
