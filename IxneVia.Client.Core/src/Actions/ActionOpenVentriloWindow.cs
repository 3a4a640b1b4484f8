/*
 * Opens the Ventrilo window only when its view model's startup logic, given the window's title,
 * returns true. When called off the UI thread, InvokeManual reposts itself to the UI dispatcher
 * and returns. On the UI thread it fetches the window instance, runs the check and opens the
 * window. A null view model or any thrown exception goes to the unexpected-error window.
 */
using System;
using System.Windows.Controls;
using System.Windows.Interactivity;
using IxneVia.Client.BL;
using IxneVia.Client.Core.Locales;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Windows;


namespace IxneVia.Client.Core.Actions
{
    public class ActionOpenVentriloWindow : TriggerAction<Control>
	{
		protected override void Invoke(object parameter)
		{
            InvokeManual();
		}

        public void InvokeManual()
        {
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() => { InvokeManual(); }));
                return;
            }



            try
            {
                var ventrilowindow = WindowsManager.Instance.GetWindowInstance<WindowVentrilo>();
                var vm = ventrilowindow.DataContext as WindowVentriloViewModel;
                if (vm.executeStartupLogic(ventrilowindow.Title))
                {
                    WindowsManager.Instance.OpenWindow<WindowVentrilo>();
                }
            }
            catch (Exception exception)
            {
                WindowErrorMsg.ShowUnexpectedError(null, exception,"ActionOpenVentriloWindow");
            }

        }
	}
}
