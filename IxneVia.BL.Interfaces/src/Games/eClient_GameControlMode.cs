/*
 * Three mixed-mode choices numbered 0 to 2 in declaration order.
 */
namespace IxneVia.BL.Interfaces.Games
{
    public enum eClient_GameControlMode
    {
        MixedWhenCursorAvailable,
        MixedNotAvailable,
        MixedAlwaysAvailable
    }
}
