/*
 * Lighting types are powers of two, and All is 7, the three combined, although the enum has no
 * [Flags]. The two indication enums carry InjectedName attributes and match the numbering of
 * eIndicationPosition and eIndicationType.
 */
namespace IxneVia.BL.Interfaces.ODKv2
{
    public enum LogitechDeviceLightingType
    {
        Mono = 1,
        RGB = 2,
        PerkeyRGB = 4,
        All = 7
    }

    [InjectedName("IndicationPosition")]
    public enum IndicationPosition
    {
        None = -1,
        TopLeftCorner,
        TopRightCorner,
        BottomLeftCorner,
        BottomRightCorner
    }

    [InjectedName("IndicationType")]
    public enum IndicationType
    {
        NoIndication,
        Dot,
        DotAndTimer
    }
}
