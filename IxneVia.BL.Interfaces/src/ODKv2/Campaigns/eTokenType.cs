/*
 * Two token kinds with fixed integer values: Private 0, Public 1.
 */
namespace IxneVia.BL.Interfaces.ODKv2.Campaigns
{
    public enum eTokenType
    {
        Private = 0,
        Public = 1
    }
}
