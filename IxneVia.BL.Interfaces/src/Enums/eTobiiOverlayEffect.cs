/*
 * Named overlay effect choices, each pinned to a fixed integer value.
 */
namespace IxneVia.BL.Interfaces.Enums
{
    public enum eTobiiOverlayEffect
    {
        Default = 0,
        Bubble = 1,
        Solid = 2,
        Invert = 3
    }
}
