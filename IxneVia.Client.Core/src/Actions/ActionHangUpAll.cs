/*
 * Hangs up the current voice calls through the session's call manager and shows any exception in
 * the standard error window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.Client.BL;
using IxneVia.Client.BL.BaseAdapters;

namespace IxneVia.Client.Core.Actions
{
    public class ActionHangUpAll : TriggerAction<Control>
    {
        protected override void Invoke(object parameter)
        {
            try
            {
                LoginSession.Instance.VoiceCallManager.HangUp();
            }
            catch (Exception ex) { WindowErrorMsg.ShowUnexpectedError(null, ex, "Hang Up All"); }
        }
    }

}
