/*
 * Why an extension's web app ended, with fixed numeric values zero through three.
 */
namespace Ixnevia.Extensions
{
    public enum ExtensionTerminationReason
    {
        Closed = 0,
        Crashed = 1,
        Relaunch = 2,
        Uninstalling = 3,
    }
}
