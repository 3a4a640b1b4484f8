/*
 * Holds the public API for an extension, plus an internal API and a store API that are each
 * guarded by a Has flag. InitODK sets the container up from the extension, a URL and the window
 * creation data.
 */
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.Client.CommonUtils.Interfaces;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.ODKv2.Store;
using IxneVia.Client.Core.Windows;
using System.Windows;

namespace IxneVia.Client.Core.ODKv2
{
    public interface IIxneviaApiContainer
    {
        /// <summary>
        /// The public API has no Has flag, unlike the internal and store APIs below.
        /// </summary>
        global::Ixnevia.ODK.Common.ODKv2API.IIxneviaAPI IxneviaApi { get; }
        /// <summary>
        /// Check this before using IxneviaInternal.
        /// </summary>
        bool HasInternalApi { get; }
        IxneviaInternalApi IxneviaInternal { get; }
        /// <summary>
        /// Check this before using IxneviaStoreAPI.
        /// </summary>
        bool HasStoreApi { get; }
        IxneviaStoreApi IxneviaStoreAPI { get; }
        void InitODK(Extension extension,
            string url,
            CreateWindowData windowData);
    }
}
