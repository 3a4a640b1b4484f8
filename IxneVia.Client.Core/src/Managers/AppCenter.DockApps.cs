using System.Windows;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.Core.Controls;
using IxneVia.Client.Core.Data;
using IxneVia.Client.Core.ViewModels;

namespace IxneVia.Client.Core.Managers
{
    /// <summary>
    /// The apps in the dock: one button per installed app that has a dock button and that the
    /// user did not take out of the dock (ItemsRemovedFromDock), named as the dock names it
    /// (GeneralUtils.GetButtonNameByButtonType); a click launches the app. Apps installed later
    /// get their button when the data manager reports them.
    /// </summary>
    public partial class AppCenter
    {
        partial void fillDock()
        {
            ODKv2ExtensionDataManager dataManager = LoginSession.Instance.ExtensionDataManager;
            foreach (ExtensionData extensionData in dataManager.GetExtensions())
            {
                addDockButton(extensionData);
            }

            ApplicationDataManager.Instance.ApplicationModel.GameShortcutsManager.AddDockedGamesButtons();

            dataManager.ExtensionInstalled += (sender, e) =>
                Application.Current.Dispatcher.BeginInvoke(new System.Action(() => addDockButton(e.ExtensionData)));
        }

        private void addDockButton(ExtensionData i_ExtensionData)
        {
            if (i_ExtensionData == null || !i_ExtensionData.HasDockButton)
            {
                return;
            }

            string uid = i_ExtensionData.UID;
            string buttonName = GeneralUtils.GetButtonNameByButtonType(i_ExtensionData);
            DockButtonsManager buttons = ApplicationDataManager.Instance.ApplicationModel.DockButtonsManager;
            if (buttons.GetButton(buttonName) != null || SettingsBL.StaticGeneral.ItemsRemovedFromDock.Value.Contains(buttonName))
            {
                return;
            }

            ButtonDock button = new ButtonDock { Name = buttonName, Content = i_ExtensionData.DisplayName, ToolTip = i_ExtensionData.DisplayName };
            button.Click += (sender, e) => ExtensionManager.LaunchApp(uid);
            buttons.AddDockButton(button, false, false);
        }
    }
}
