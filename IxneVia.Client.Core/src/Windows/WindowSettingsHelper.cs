/*
 * Saves a window's property settings into the logged-in session's extension settings, keyed by an
 * extension UID and by a window name derived from the window ID.
 */
using IxneVia.BL.Interfaces.Settings;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.CommonUtils.Logging;
using System;
using System.Diagnostics.CodeAnalysis;

namespace IxneVia.Client.Core.Windows
{
    public static class WindowSettingsHelper
    {
        [SuppressMessage("Style", "IDE0001:Simplify Names", Justification = "<Pending>")]
        [SuppressMessage("Usage", "UnusedParameters")]
        public static void SaveWindowToSettings(WindowsPropertiesSettings windowSettings)
        {
            // Any exception is logged and swallowed, so a failed save never reaches the caller.
            try
            {
                IExtensionSettings extensionSettings = LoginSession.Instance.NewSettingManager.Extensions;

                // When the settings carry no UID, one is derived from WindowId. If neither source
                // yields a UID, the save is skipped without logging.
                string uid = windowSettings.UID ?? WindowUtils.GetUIDFromWindowID(windowSettings.WindowId);

                if (string.IsNullOrEmpty(uid))
                {
                    return;
                }

                // We need it here only for naming and not for getting the window class, since the window may not exist
                string windowName = WindowUtils.ConvertWindowIdToWindowName(windowSettings.WindowId);

                extensionSettings.SetExtensionWindowProperties(uid, windowName, windowSettings);
            }
            catch (Exception ex)
            {
                LogHelper.GetLogger().LogErrorEx("Failed to save window settings", ex);
            }
        }
    }
}
