/*
 * Describes one extension: its UID comes from IInternalExtensionData, a settable group tracks its
 * type, location and enabled or unpacked state, and a read-only group exposes names, version,
 * author, permissions and metadata.
 */
using System;

namespace Ixnevia.Extensions
{
    public interface IExtensionData : IInternalExtensionData
    {
        #region Properties
        ExtensionType Type { get; set; }
        string PathOnDisk { get; set; }
        bool DisableAddToUninstaller { get; set; }
        /// <summary>
        /// Read-only through this interface, unlike IsEnabled and IsUnpacked just below.
        /// </summary>
        bool IsInstalled { get; }
        bool IsEnabled { get; set; }
        bool IsUnpacked { get; set; }
        bool HasLauncherIcon { get; }
        bool IsWebApp { get; }
        /// <summary>The manifest asks for the developer tools with each window.</summary>
        bool OpenDevTools { get; }
        #endregion

        #region Read-only properties
        string DisplayName { get; }
        string Name { get; }
        Version Version { get; }
        string Author { get; }
        string Description { get; }
        string DockButtonTitle { get; }
        int Permissions { get; }
        object Data { get; }
        string TaskbarIcon { get; }
        IExtensionBasicMetadata BasicMetadata { get; }
        #endregion

    }
}
