/*
 * Asks the session's internet connection manager to try to reconnect when the trigger fires.
 */
using IxneVia.Client.BL;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace IxneVia.Client.Core.Actions
{
    public class ActionReconnectToTheInternet : TriggerAction<UIElement>
    {
        protected override void Invoke(object parameter)
        {
            LoginSession.Instance.InternetConnectionManager.TryReconnect();
        }
    }
}
