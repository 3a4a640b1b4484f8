/*
 * None and its alias Disabled are -1; the four corners run from 0 to 3.
 */
namespace IxneVia.BL.Interfaces.Enums
{
    public enum eIndicationPosition
    {
        None = -1,
        TopLeftCorner,
        TopRightCorner,
        BottomLeftCorner,
        BottomRightCorner,
        Disabled = None
    }
}
