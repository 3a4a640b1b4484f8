using System;
using System.Windows;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// State of the in-game TeamSpeak launcher: operational, or suspended while TeamSpeak cannot
    /// be reached. Pointing at a disabled button, or clicking the suspended launcher, makes the
    /// launcher show why it cannot be used.
    /// </summary>
    public class WindowTeamSpeakLauncherViewModel : BaseWindowViewModel
    {
        private static readonly Type s_ThisType = typeof(WindowTeamSpeakLauncherViewModel);

        public static readonly DependencyProperty LauncherOperationalStateProperty = DependencyProperty.Register("LauncherOperationalState", typeof(eTeamSpeakLauncherOperationalState), s_ThisType, new PropertyMetadata(eTeamSpeakLauncherOperationalState.Operational, LauncherOperationalState_Changed));
        public static readonly DependencyProperty ShouldShowErrorMessageWhenSuspendedProperty = DependencyProperty.Register("ShouldShowErrorMessageWhenSuspended", typeof(bool), s_ThisType);
        public static readonly DependencyProperty ShouldShowErrorOnFullTeamSpeakButtonProperty = DependencyProperty.Register("ShouldShowErrorOnFullTeamSpeakButton", typeof(bool), s_ThisType);
        public static readonly DependencyProperty ShouldShowErrorOnChannelAndNotificationsButtonsProperty = DependencyProperty.Register("ShouldShowErrorOnChannelAndNotificationsButtons", typeof(bool), s_ThisType);

        public WindowTeamSpeakLauncherViewModel()
            : base("WindowTeamSpeakLauncher", true)
        {
        }

        public eTeamSpeakLauncherOperationalState LauncherOperationalState
        {
            get { return (eTeamSpeakLauncherOperationalState)GetValue(LauncherOperationalStateProperty); }
            set { SetValue(LauncherOperationalStateProperty, value); }
        }

        public bool ShouldShowErrorMessageWhenSuspended
        {
            get { return (bool)GetValue(ShouldShowErrorMessageWhenSuspendedProperty); }
            set { SetValue(ShouldShowErrorMessageWhenSuspendedProperty, value); }
        }

        public bool ShouldShowErrorOnFullTeamSpeakButton
        {
            get { return (bool)GetValue(ShouldShowErrorOnFullTeamSpeakButtonProperty); }
            set { SetValue(ShouldShowErrorOnFullTeamSpeakButtonProperty, value); }
        }

        public bool ShouldShowErrorOnChannelAndNotificationsButtons
        {
            get { return (bool)GetValue(ShouldShowErrorOnChannelAndNotificationsButtonsProperty); }
            set { SetValue(ShouldShowErrorOnChannelAndNotificationsButtonsProperty, value); }
        }

        /// <summary>
        /// A click on the suspended launcher shows why it is suspended.
        /// </summary>
        public void ClickInSuspendedMode()
        {
            ShouldShowErrorMessageWhenSuspended = true;
        }

        public void receiveFeedabckOnButtonFullTSDisabledAndMouseOvered()
        {
            ShouldShowErrorOnFullTeamSpeakButton = true;
        }

        public void receiveFeedbackOnEitherButtonChannelOrNotificationsDisabledAndMouseOvered()
        {
            ShouldShowErrorOnChannelAndNotificationsButtons = true;
        }

        /// <summary>
        /// Back to operational, the error indications are cleared.
        /// </summary>
        private static void LauncherOperationalState_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WindowTeamSpeakLauncherViewModel viewModel = (WindowTeamSpeakLauncherViewModel)d;
            if ((eTeamSpeakLauncherOperationalState)e.NewValue == eTeamSpeakLauncherOperationalState.Operational)
            {
                viewModel.ShouldShowErrorMessageWhenSuspended = false;
                viewModel.ShouldShowErrorOnFullTeamSpeakButton = false;
                viewModel.ShouldShowErrorOnChannelAndNotificationsButtons = false;
            }
        }
    }
}
