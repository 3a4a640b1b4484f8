using Ixnevia.Extensions;

namespace IxneVia.Client.BL.ODKAdapters
{
    /// <summary>
    /// Exposes the internal extension data of an extension.
    /// </summary>
    public interface IExtensionDataContainer
    {
        /// <summary>
        /// Returns the extension data object that is used internally in the client.
        /// </summary>
        IInternalExtensionData ExtensionData { get; }
    }
}
