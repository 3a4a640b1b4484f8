using Ixnevia.Extensions;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.Core.Actions;

namespace IxneVia.Client.Core.Web.CEF.Handlers.IxneviaResourceHandlers
{
    /// <summary>
    /// Handles ixnevia://settings/[tab]#[anchor] urls: opens the settings window on that tab.
    /// </summary>
    internal static class IxneviaSettingResourceHandler
    {
        /// <summary>Opens the settings window at the url's path ("tab") and fragment ("#anchor").</summary>
        public static void HandleSettingsUrl(System.Uri i_Url, LaunchAppParameters.OriginCaller i_Origin)
        {
            string location = System.Uri.UnescapeDataString(i_Url.AbsolutePath.Trim('/')) + i_Url.Fragment;
            RunOnGUI.RunGUIAsyncWithError(() => new ActionOpenSettingsWindow().InvokeManual(i_Origin, null, location));
        }
    }
}
