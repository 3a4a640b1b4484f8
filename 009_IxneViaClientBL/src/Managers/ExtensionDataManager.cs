using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.ODKAdapters;

namespace IxneVia.Client.BL.ODKv2.Managers.DataManager
{
    /// <summary>
    /// The installed apps' data manager (ODKv2ExtensionDataManager) under the name its older
    /// callers use; it is the one the session holds.
    /// </summary>
    public class ExtensionDataManager : ODKv2ExtensionDataManager
    {
        /// <summary>The folder the apps are installed to.</summary>
        public static string GetLocalExtensionPath()
        {
            return ODKv2Manager.GetLocalExtensionPath();
        }
    }
}
