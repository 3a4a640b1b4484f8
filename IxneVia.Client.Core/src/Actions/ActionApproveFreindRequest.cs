/*
 * Approves a pending buddy request by asking the account's service, when it is an IBuddiesService,
 * to authorize that account. The account is the trigger parameter, else the ChattableBuddy
 * property, else the first item of the bound ChattableBuddies collection. InvokeManual() runs that
 * same selection, while InvokeManual(account) skips it and approves the given account directly.
 * The approval always runs on the application dispatcher thread, and an exception thrown during
 * authorization is shown in an unexpected-error window instead of escaping.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.Client.Core.ViewModels;
using System.Windows.Interactivity;
using System.Windows;
using System.Windows.Threading;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.Client.Core.Actions
{
	public class ActionApproveFreindRequest : TriggerAction<Control>
	{
		/// <summary>
		/// Bound fallback collection: only its first entry is read, and only when neither the
		/// parameter nor ChattableBuddy supplies an account.
		/// </summary>
		public static readonly DependencyProperty ChattableBuddiesProperty = DependencyProperty.Register("ChattableBuddies", typeof (BOCDictionary<ICSAccount>), typeof (ActionApproveFreindRequest));

		public BOCDictionary<ICSAccount> ChattableBuddies
		{
			get { return (BOCDictionary<ICSAccount>) GetValue(ChattableBuddiesProperty); }
			set { SetValue(ChattableBuddiesProperty, value); }
		}

		public ICSAccount ChattableBuddy { get; set; }

		public void InvokeManual()
		{
			Invoke(ChattableBuddy);
		}

		public void InvokeManual(ICSAccount i_ChattableBuddy)
		{
			ApproveFriendRequest(i_ChattableBuddy);
		}

		protected override void Invoke(object parameter)
		{
			// Approves the account passed as parameter, else ChattableBuddy, else the first entry
			// of ChattableBuddies.
			ICSAccount buddy = parameter as ICSAccount ?? ChattableBuddy;
			// Count and index are read through the Collection<ICSAccount> view; an unset or empty
			// collection leaves buddy null, so nothing is approved.
			if (buddy == null && ChattableBuddies != null && ((Collection<ICSAccount>) ChattableBuddies).Count > 0)
				buddy = ((Collection<ICSAccount>) ChattableBuddies)[0];
			if (buddy == null)
				return;
			// The approval is queued, not run inline, so Invoke returns before it happens.
			Application.Current.Dispatcher.BeginInvoke(new Action(()=>
			                                                      	{
			                                                      		ApproveFriendRequest(buddy);
			                                                      	}));
		}

		protected void ApproveFriendRequest(ICSAccount i_ChattableBuddy)
		{
			// A call from another thread re-posts itself to the dispatcher and returns; the queued
			// call then passes this check and does the work.
			if (!Application.Current.Dispatcher.CheckAccess())
			{
				Application.Current.Dispatcher.BeginInvoke(new Action(()=>
				{
					ApproveFriendRequest(i_ChattableBuddy);
				}));
				return;
			}
			try
			{
				// Accounts whose service does not implement IBuddiesService are skipped without
				// any message.
				var accountService = i_ChattableBuddy.Service as IBuddiesService;
				if(accountService != null)
				{
					accountService.AuthorizeBuddy(i_ChattableBuddy);
				}
			}
			catch(Exception ex)
			{
				WindowErrorMsg.ShowUnexpectedError(null, ex, "ActionChatWithBuddy");
			}
		}
	}
}
