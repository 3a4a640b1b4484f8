/*
 * Opens the bug report window through the window manager's message and error window helper. It can
 * be started from an XAML trigger or a direct InvokeManual call, and any failure is shown in the
 * unexpected-error window.
 */
using System;
using System.Windows;
using System.Windows.Interactivity;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.Core.Locales;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Windows;
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.Client.Core.Actions
{
    public class ActionOpenBugReportWindow : TriggerAction<UIElement>
	{
		protected override void Invoke(object parameter)
		{
            InvokeManual();
		}

        public void InvokeManual()
        {

            try
            {
                WindowsManager.Instance.MessageAndErrorWindowsManagerObj.ShowMessage_BugReportWindow();
            }
            catch (Exception exception)
            {
                WindowErrorMsg.ShowUnexpectedError(null, exception, "ActionOpenWindowBugReport");
            }

        }
	}
}
