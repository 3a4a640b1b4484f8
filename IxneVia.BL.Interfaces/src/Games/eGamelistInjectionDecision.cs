/*
 * NotSupported is -1, None 0 and Tracked 2; e_InWhitelist and Injectable alias Supported, value 1.
 */
namespace IxneVia.BL.Interfaces.Games
{
    public enum eGamelistInjectionDecision
    {
        NotSupported = -1,
        None,
        Supported,
        Tracked,
        e_InWhitelist = Supported,
        Injectable = Supported
    }
}
