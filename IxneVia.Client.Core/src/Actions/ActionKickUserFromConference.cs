/*
 * Removes one participant from a voice conference, or hangs up the user's own call when the
 * participant is the signed-in user.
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
    public class ActionKickUserFromConference : TriggerAction<Control>
    {
        #region Actions DependencyProperties

        public static readonly DependencyProperty CallableToKickProperty =
             DependencyProperty.Register("CallableToKick", typeof(ICallable), typeof(ActionKickUserFromConference), new UIPropertyMetadata(null));

        #endregion

        public ICallable CallableToKick
        {
            get { return (ICallable)GetValue(CallableToKickProperty); }
            set { SetValue(CallableToKickProperty, value); }
        }

        protected override void Invoke(object parameter)
        {
            try
            {
                // Accounts are matched by AccountID; if the target is the signed-in user, the
                // whole call is hung up instead of the user being kicked.
                if (((AccountServiceBase)LoginSession.Instance.SkypeService).Model.LoggedInUser.AccountID == CallableToKick.AccountID)
                {
                    LoginSession.Instance.VoiceCallManager.HangUp();
                }
                else
                {
                    // KickParticipants takes a collection, so the single target is wrapped in a
                    // one-item dictionary.
                    var CallableBoc = new BOCDictionary<ICallable>();
                    CallableBoc.Add(CallableToKick);

                    LoginSession.Instance.VoiceCallManager.KickParticipants(CallableBoc);
                }
            }
            catch (Exception ex) { WindowErrorMsg.ShowUnexpectedError(null, ex, "Kick User"); }
        }
    }

}
