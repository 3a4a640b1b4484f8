/*
 * Capture scopes numbered 0 to 3, with All as the default zero.
 */
namespace IxneVia.BL.Interfaces.Enums
{
    public enum eMouseCaptureMethod
    {
        All,
        GameOnly,
        DesktopOnly,
        None
    }
}
