/*
 * Two WPF trigger actions copy a string from a XAML-bound dependency property onto the account
 * held in a second bound property. The mood-text action picks how to write by the account's
 * service type: Skype accounts take the MoodText property, and Purplizer-based services take a
 * SetMoodText call. The display-name action sets DisplayName directly. Both report any exception
 * through the unexpected-error window rather than letting it escape the trigger.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using IxneVia.Client.BL.PurplizerAdapters;
using IxneVia.Client.BL.SkypeAdapters;
using IxneVia.BL.Interfaces.ObjectModel;

namespace IxneVia.Client.Core.Actions
{
	public class ActionChangeMoodTextGeneric : TriggerAction<UIElement>
	{

		public static readonly DependencyProperty MoodTextProperty = DependencyProperty.Register("MoodText", typeof (string), typeof (ActionChangeMoodTextGeneric));
		public string MoodText
		{
			get { return (string) GetValue(MoodTextProperty); }
			set { SetValue(MoodTextProperty, value); }
		}


		public static readonly DependencyProperty LoggedInUserProperty = DependencyProperty.Register("LoggedInUser", typeof(ICSAccount), typeof (ActionChangeMoodTextGeneric));
		public ICSAccount LoggedInUser
		{
			get { return (ICSAccount) GetValue(LoggedInUserProperty); }
			set { SetValue(LoggedInUserProperty, value); }
		}


		protected override void Invoke(object parameter)
		{
		    try
			{
				KeyEventArgs keyEventArgs = parameter as KeyEventArgs;

				// Any key event, Return included, skips the write, so only non-key triggers such
				// as a click reach the account. A null account also skips it, and a service
				// matching neither type check leaves the mood text unchanged.
				if(keyEventArgs == null && LoggedInUser != null)
				{
				    if (LoggedInUser.Service is SkypeService)
				    {
				        LoggedInUser.MoodText = MoodText;
				    }
                    if(LoggedInUser.Service is PurplizerServiceBase)
                    {
						((PurplizerServiceBase)LoggedInUser.Service).SetMoodText(MoodText);
                    }
				}
			}
			catch (Exception exception)
			{
				WindowErrorMsg.ShowUnexpectedError(null, exception, "Unable to set moodtext");
			}
		}
	}

	public class ActionChangeDisplayNameGeneric : TriggerAction<UIElement>
	{
		public static readonly DependencyProperty DisplayNameProperty = DependencyProperty.Register("DisplayName", typeof (string), typeof (ActionChangeDisplayNameGeneric));
		public string DisplayName
		{
			get { return (string) GetValue(DisplayNameProperty); }
			set { SetValue(DisplayNameProperty, value); }
		}


		public static readonly DependencyProperty LoggedInUserProperty = DependencyProperty.Register("LoggedInUser", typeof(ICSAccount), typeof (ActionChangeDisplayNameGeneric));
		public ICSAccount LoggedInUser
		{
			get { return (ICSAccount) GetValue(LoggedInUserProperty); }
			set { SetValue(LoggedInUserProperty, value); }
		}


		protected override void Invoke(object parameter)
		{
			try
			{
                KeyEventArgs keyEventArgs = parameter as KeyEventArgs;
                // For example, pressing Tab in a bound text box does nothing, while Return or a
                // button click sets the name. A null account still skips the write.
                if (keyEventArgs == null || keyEventArgs.Key == System.Windows.Input.Key.Return)
				{
					if(LoggedInUser != null)
					{
						LoggedInUser.DisplayName = DisplayName;
					}
                }
			}
			catch (Exception exception)
			{
				WindowErrorMsg.ShowUnexpectedError(null, exception, "Unable to set displayname");
			}
		}
	}
}
