using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using Ixnevia.Extensions;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core.Actions
{
    /// <summary>
    /// Opens the settings window, on the tab whose header is SettingsPageHeader when one is set
    /// (as ActionOpenSettingsWindowHotKeysTab does for the hotkeys tab).
    /// </summary>
    public class ActionOpenSettingsWindow : TriggerAction<UIElement>
    {
        public static readonly Type s_ThisType = typeof(ActionOpenSettingsWindow);
        public static readonly DependencyProperty SettingsPageHeaderProperty = DependencyProperty.Register("SettingsPageHeader", typeof(string), s_ThisType);

        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        public string SettingsPageHeader
        {
            get { return (string)GetValue(SettingsPageHeaderProperty); }
            set { SetValue(SettingsPageHeaderProperty, value); }
        }

        protected override void Invoke(object parameter)
        {
            InvokeManual();
        }

        public void InvokeManual(string i_SettingsPageHeader)
        {
            SettingsPageHeader = i_SettingsPageHeader;
            InvokeManual();
        }

        /// <summary>
        /// The location takes the form "tab" or "tab#anchor"; its tab part is taken as the page
        /// header.
        /// </summary>
        public void InvokeManual(LaunchAppParameters.OriginCaller i_Origin, string i_OriginUID, string i_Location)
        {
            s_Logger.LogInfo(string.Format("Opening settings from {0} ({1}) at {2}", i_Origin, i_OriginUID, i_Location));
            InvokeManual(i_Location?.Split('#')[0]);
        }

        public void InvokeManual()
        {
            try
            {
                WindowSettings windowSettings = WindowsManager.Instance.GetWindowInstance<WindowSettings>();

                if (!string.IsNullOrEmpty(SettingsPageHeader))
                {
                    foreach (TabItem tabItem in windowSettings.SettingsTabControl.Items)
                    {
                        if (SettingsPageHeader.Equals(tabItem.Header as string))
                        {
                            windowSettings.SettingsTabControl.SelectedItem = tabItem;
                            break;
                        }
                    }
                }

                WindowsManager.Instance.OpenWindow<WindowSettings>();
            }
            catch (Exception ex)
            {
                WindowErrorMsg.ShowUnexpectedError(null, ex, "ActionOpenSettingsWindow");
            }
        }
    }
}
