/*
 * Runs when its trigger fires and turns the bound action option and the selected buddies into one
 * request to the login session's voice call manager: placing calls, adding to a conference or
 * answering an incoming call. Each branch that reaches the manager records an analytics event
 * first. Both dependency properties are read at invoke time, so bindings must supply them before
 * the trigger fires. One catch around the whole switch handles errors from every branch.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework.Logging;
using IxneVia.Client.BL.Managers;
using System.Windows.Interactivity;
using IxneVia.Client.Core.ViewModels;

namespace IxneVia.Client.Core.Actions
{
	/// <summary>
	/// Places, extends or answers voice calls for the selected buddies depending on the bound
	/// action.
	/// </summary>
	public class ActionCallBuddies : TriggerAction<FrameworkElement>
	{
		#region Dependency Properties

		/// <summary>
		/// Owner type passed to both registrations below; each registered name matches its wrapper
		/// property so bindings resolve.
		/// </summary>
		private static readonly Type s_ThisType = typeof(ActionCallBuddies);
		
		public static readonly DependencyProperty SelectedBuddiesProperty =
			DependencyProperty.Register("SelectedBuddies", typeof(BOCDictionary<ICSAccount>), s_ThisType);

		public static readonly DependencyProperty VoiceCallOptionOnSelectedBuddiesProperty =
			DependencyProperty.Register("VoiceCallOptionOnSelectedBuddies", typeof(VoiceCallManager.eCurrentApplicableActions), s_ThisType);

		public BOCDictionary<ICSAccount> SelectedBuddies
		{
			get { return (BOCDictionary<ICSAccount>)GetValue(SelectedBuddiesProperty); }
			set { SetValue(SelectedBuddiesProperty, value); }
		}

		public VoiceCallManager.eCurrentApplicableActions VoiceCallOptionOnSelectedBuddies
		{
			get { return (VoiceCallManager.eCurrentApplicableActions)GetValue(VoiceCallOptionOnSelectedBuddiesProperty); }
			set { SetValue(VoiceCallOptionOnSelectedBuddiesProperty, value); }
		} 

		#endregion

		protected override void Invoke(object parameter)
		{
			try
			{
				// An option that matches no case leaves the switch without auditing or calling the
				// manager.
				switch (VoiceCallOptionOnSelectedBuddies)
				{
						case VoiceCallManager.eCurrentApplicableActions.CallcBuddies:

						// Indexing the first buddy throws when the selection is empty, before any
						// call is placed or audited.
						var buddyToCall = SelectedBuddies[0];
						// The whole selection goes to PlaceCallsAsync, the same call the
						// conference case makes, although the audit label names one participant.
						GAnalyticsAuditerHelper.AuditEvent("Voice Call", "Calling 1 Participant", CommonUtils.GAuditing.eEventCategories.CoolFeature);
						BL.LoginSession.Instance.VoiceCallManager.PlaceCallsAsync(SelectedBuddies.Cast<ICallable>());

						break;

					case VoiceCallManager.eCurrentApplicableActions.CreateConference:
						
						// More than four buddies shows an error and places no call.
						if (SelectedBuddies.Cast<ICallable>().Count() > 4)
						{
							WindowsManager.Instance.MessageAndErrorWindowsManagerObj.ShowMessage_SkypeCantCallMoreThanFourBuddiesError();
							break;
						}

						// The label counts the selection, so three buddies are audited as "Calling
						// 3 Participants".
						GAnalyticsAuditerHelper.AuditEvent("Voice Call", "Calling " + SelectedBuddies.Count + " Participants", CommonUtils.GAuditing.eEventCategories.CoolFeature);
						BL.LoginSession.Instance.VoiceCallManager.PlaceCallsAsync( SelectedBuddies.Cast<ICallable>() );

						break;

					case VoiceCallManager.eCurrentApplicableActions.AddToConference:
						
						// The limit counts only the current selection: five selected buddies show
						// the error, while four proceed to AddToConference.
						if (SelectedBuddies.Cast<ICallable>().Count() > 4)
						{
							WindowsManager.Instance.MessageAndErrorWindowsManagerObj.ShowMessage_SkypeCantCallMoreThanFourBuddiesError();
							break; 
						}

						GAnalyticsAuditerHelper.AuditEvent("Voice Call", "Adding " + SelectedBuddies.Count + " Participants to the conference", CommonUtils.GAuditing.eEventCategories.CoolFeature);
						BL.LoginSession.Instance.VoiceCallManager.AddToConference(SelectedBuddies.Cast<ICallable>());

						break;

					case VoiceCallManager.eCurrentApplicableActions.AnswerConference:
						// Both events are audited, so a conference answer is also counted as a
						// plain answer.
						GAnalyticsAuditerHelper.AuditEvent("Voice Call", "Answering incoming conference call", CommonUtils.GAuditing.eEventCategories.CoolFeature);
						GAnalyticsAuditerHelper.AuditEvent("Voice Call", "Answering incoming call", CommonUtils.GAuditing.eEventCategories.CoolFeature);

						// SelectedBuddies is not read in either answer case; the manager answers
						// the incoming call on its own.
						BL.LoginSession.Instance.VoiceCallManager.AnswerIncomingCall();
						break;
					
					case VoiceCallManager.eCurrentApplicableActions.Answer:
						GAnalyticsAuditerHelper.AuditEvent("Voice Call", "Answering incoming call", CommonUtils.GAuditing.eEventCategories.CoolFeature);
						
						BL.LoginSession.Instance.VoiceCallManager.AnswerIncomingCall();
						break;
				}
			}
			catch (Exception ex)
			{
				// A "not online" error cancels the pending outgoing calls instead of showing an
				// error window.
				if (ex.Message.ToLower().Contains("not online"))
				{
					// The match is case-insensitive through ToLower, so a message such as "User
					// Not Online" also cancels.
					BL.LoginSession.Instance.VoiceCallManager.CancelOutgoingCalls();
				}
				else
				{
					// Any other exception is shown in the unexpected-error window labelled "Call
					// Buddies" and is not rethrown, so the trigger's caller never sees it.
					WindowErrorMsg.ShowUnexpectedError(null, ex, "Call Buddies");
				}
			}
		}
	}
}
