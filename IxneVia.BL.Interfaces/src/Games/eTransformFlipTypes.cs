/*
 * None is the default zero, followed by Vertical and Horizontal.
 */
namespace IxneVia.BL.Interfaces.Games
{
    public enum eTransformFlipTypes
    {
        None,
        Vertical,
        Horizontal
    }


}
