using System.Collections.Generic;

namespace IxneVia.Client.BL.ODKAdapters
{
    /// <summary>
    /// An app manifest part that declares extra (service) objects, by name, for the app's pages.
    /// </summary>
    public interface ISupportsExtraObjects
    {
        Dictionary<string, ServiceObjectData> ExtraObjects { get; }
    }
}
