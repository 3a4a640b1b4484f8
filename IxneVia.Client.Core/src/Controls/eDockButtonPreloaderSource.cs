/*
 * Enum of two preloader sources; Operational is the zero default.
 */
namespace IxneVia.Client.Core.Controls
{
    public enum eDockButtonPreloaderSource
    {
        Operational,
        Simulated,
    }
}
