/*
 * Kinds of change reported for an extension: removal or installation.
 */
namespace Ixnevia.Extensions
{
    public enum ExtensionDataEventType
    {
        Removed,
        Installed
    }
}
