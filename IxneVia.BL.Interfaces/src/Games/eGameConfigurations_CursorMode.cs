/*
 * System is the default zero and Bitmap is 1.
 */
namespace IxneVia.BL.Interfaces.Games
{
    public enum eGameConfigurations_CursorMode
    {
        System = 0,
        Bitmap
    }
}
