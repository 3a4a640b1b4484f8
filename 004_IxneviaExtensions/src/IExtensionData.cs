using System;

namespace Ixnevia.Extensions
{
    public interface IExtensionData : IInternalExtensionData
    {
        #region Properties
        ExtensionType Type { get; set; }
        string PathOnDisk { get; set; }
        bool DisableAddToUninstaller { get; set; }
        bool IsInstalled { get; }
        bool IsEnabled { get; set; }
        bool IsUnpacked { get; set; }
        bool HasLauncherIcon { get; }
        bool IsWebApp { get; }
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
        /// <summary>The icon file the app's windows show in the taskbar; null when it has none.</summary>
        string TaskbarIcon { get; }
        #endregion

    }
}
