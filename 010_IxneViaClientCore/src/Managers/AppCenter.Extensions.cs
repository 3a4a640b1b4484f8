using Ixnevia.Extensions;
using IxneVia.Client.Core.ODKv2;

namespace IxneVia.Client.Core.Managers
{
    /// <summary>
    /// The apps (extensions) part of the application center.
    /// </summary>
    public partial class AppCenter
    {
        /// <summary>
        /// Installs, launches and closes the apps (extensions).
        /// </summary>
        public ODKv2ExtensionManager ExtensionManager { get; private set; }

        /// <summary>
        /// The app service the app-facing APIs use: the extension manager.
        /// </summary>
        public IExtensionsService ExtensionsService => ExtensionManager;

        partial void createExtensionManager()
        {
            ExtensionManager = new ODKv2ExtensionManager();
        }
    }
}
