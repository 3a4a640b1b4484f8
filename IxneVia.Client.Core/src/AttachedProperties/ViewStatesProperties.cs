/*
 * Declares WPF attached properties that hold view-state enums on any element, plus a small
 * click-suppression routine for a marketplace install button. Changing
 * CalculateMarketplaceInstallButtonOverride on a ButtonWithExtendedProperties starts watching that
 * button's AddOnInstallState. When the install state becomes Installed or InIdleTimeInstall,
 * IgnoreMarketplaceInstallButtonClick is raised and two mouse handlers are attached. A mouse
 * enter, or the second left press, clears the flag, zeroes the press counter and detaches both
 * handlers. The counter is itself an attached property, so each button keeps its own count.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL.MusicPlayerControllerAdapters;
using IxneVia.Client.Core.Controls;
using IxneVia.Client.Core.Utils;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.ViewModels.WindowMarketplaceViewModels.Enums;
using Enums = IxneVia.Client.Core.ViewModels.WindowMarketplaceViewModels.Enums;

namespace IxneVia.Client.Core.AttachedProperties
{
    public class ViewStatesProperties
    {
        /// <summary>
        /// Owner type passed to every RegisterAttached call in this class.
        /// </summary>
        private static readonly Type s_ThisType = typeof(ViewStatesProperties);
        /// <summary>
        /// Like the other enum properties here, this one is registered without metadata, so an
        /// unset element reads back the enum's default value and no change callback runs.
        /// </summary>
        public static readonly DependencyProperty WindowDockDockingStateProperty = DependencyProperty.RegisterAttached("WindowDockDockingState", typeof(eDockDockingState), s_ThisType);

        public static eDockDockingState GetWindowDockDockingState(DependencyObject obj)
        {
            return (eDockDockingState)obj.GetValue(WindowDockDockingStateProperty);
        }

        public static void SetWindowDockDockingState(DependencyObject obj, eDockDockingState value)
        {
            obj.SetValue(WindowDockDockingStateProperty, value);
        }

        public static readonly DependencyProperty GuidanceNotificationViewStateProperty = DependencyProperty.RegisterAttached("GuidanceNotificationViewState", typeof(eGuidanceNotificationType), s_ThisType);

        public static eGuidanceNotificationType GetGuidanceNotificationViewState(DependencyObject obj)
        {
            return (eGuidanceNotificationType)obj.GetValue(GuidanceNotificationViewStateProperty);
        }

        public static void SetGuidanceNotificationViewState(DependencyObject obj, eGuidanceNotificationType value)
        {
            obj.SetValue(GuidanceNotificationViewStateProperty, value);
        }

        public static readonly DependencyProperty UpdateViewStateProperty = DependencyProperty.RegisterAttached("UpdateViewState", typeof(eUpdateViewState), s_ThisType);

        public static eUpdateViewState GetUpdateViewState(DependencyObject obj)
        {
            return (eUpdateViewState)obj.GetValue(UpdateViewStateProperty);
        }

        public static void SetUpdateViewState(DependencyObject obj, eUpdateViewState value)
        {
            obj.SetValue(UpdateViewStateProperty, value);
        }

        public static readonly DependencyProperty MarketplaceViewStateProperty = DependencyProperty.RegisterAttached("MarketplaceViewState", typeof(eMarketplaceViewState), s_ThisType);

        public static eMarketplaceViewState GetMarketplaceViewState(DependencyObject obj)
        {
            return (eMarketplaceViewState)obj.GetValue(MarketplaceViewStateProperty);
        }

        public static void SetMarketplaceViewState(DependencyObject obj, eMarketplaceViewState value)
        {
            obj.SetValue(MarketplaceViewStateProperty, value);
        }

        public static readonly DependencyProperty AddOnInstallStateProperty = DependencyProperty.RegisterAttached("AddOnInstallState", typeof(eInstallState), s_ThisType);

        public static eInstallState GetAddOnInstallState(DependencyObject obj)
        {
            return (eInstallState)obj.GetValue(AddOnInstallStateProperty);
        }

        public static void SetAddOnInstallState(DependencyObject obj, eInstallState value)
        {
            obj.SetValue(AddOnInstallStateProperty, value);
        }

        /// <summary>
        /// Only this property in the class has a change callback. The default is false, so the
        /// callback runs when the value first differs from that, for example when XAML sets it to
        /// true.
        /// </summary>
        public static readonly DependencyProperty CalculateMarketplaceInstallButtonOverrideProperty =
            DependencyProperty.RegisterAttached("CalculateMarketplaceInstallButtonOverride", typeof(bool), s_ThisType, new PropertyMetadata(CalculateMarketplaceInstallButtonOverride_Changed));

        public static bool GetCalculateMarketplaceInstallButtonOverride(DependencyObject obj)
        {
            return (bool)obj.GetValue(CalculateMarketplaceInstallButtonOverrideProperty);
        }

        public static void SetCalculateMarketplaceInstallButtonOverride(DependencyObject obj, bool value)
        {
            obj.SetValue(CalculateMarketplaceInstallButtonOverrideProperty, value);
        }

        private static void CalculateMarketplaceInstallButtonOverride_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = d as ButtonWithExtendedProperties;

            // The descriptor for the button type lets a plain EventHandler hear every change of
            // AddOnInstallState on one instance, although that property has no metadata callback
            // of its own.
            var descriptor = DependencyPropertyDescriptor.FromProperty(AddOnInstallStateProperty, typeof(ButtonWithExtendedProperties));

            if (descriptor != null)
            {
                descriptor.AddValueChanged(button, ButtonInsatll_AddOnInstallStatePropertyChanged);

                UIHelper.RegisterValueChanged(descriptor, button, ButtonInsatll_AddOnInstallStatePropertyChanged);
            }
        }

        /// <summary>
        /// Runs after each change of AddOnInstallState on a watched button. Only Installed and
        /// InIdleTimeInstall turn on the suppression; any other state leaves the flag and the
        /// handlers as they are.
        /// </summary>
        private static void ButtonInsatll_AddOnInstallStatePropertyChanged(object sender, EventArgs args)
        {
            var button = sender as ButtonWithExtendedProperties;

            eInstallState state = GetAddOnInstallState(button);

            if (state == eInstallState.Installed || state == eInstallState.InIdleTimeInstall)
            {
                // The flag stays true until resetIgnoreMarketplaceInstallButtonLogic clears it
                // after a mouse enter or a second press.
                SetIgnoreMarketplaceInstallButtonClick(button, true);
                button.MouseEnter += button_MouseEnter;
                button.PreviewMouseLeftButtonDown += button_PreviewMouseLeftButtonDown;
            }
        }

        /// <summary>
        /// Counts left presses through the preview (tunneling) event, which reaches the button
        /// before its own click handling. With the counter at 0, a press only raises it to 1; the
        /// next press finds 1 and resets. Example: the state turns Installed, press one gives count
        /// 1 with the flag still true, and press two gives count 0 with the flag false and the
        /// handlers removed.
        /// </summary>
        static void button_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var button = sender as ButtonWithExtendedProperties;

            int clicksCount = GetPrivcate_IgnoreMarketplaceInstallButtonClicksCount(button);

            if (clicksCount >= 1)
            {
                resetIgnoreMarketplaceInstallButtonLogic(button);
            }
            else
            {
                SetPrivcate_IgnoreMarketplaceInstallButtonClicksCount(button, clicksCount + 1);
            }
        }

        /// <summary>
        /// Entering the button with the mouse clears the suppression at once, whatever the press
        /// count is.
        /// </summary>
        static void button_MouseEnter(object sender, MouseEventArgs e)
        {
            var button = sender as ButtonWithExtendedProperties;
            resetIgnoreMarketplaceInstallButtonLogic(button);
        }

        /// <summary>
        /// Undoes all that ButtonInsatll_AddOnInstallStatePropertyChanged set up: it clears the
        /// flag, zeroes the counter and removes both handlers. Later presses and mouse entries then
        /// leave the state alone until AddOnInstallState changes again to Installed or
        /// InIdleTimeInstall.
        /// </summary>
        private static void resetIgnoreMarketplaceInstallButtonLogic(ButtonWithExtendedProperties i_Button)
        {
            SetIgnoreMarketplaceInstallButtonClick(i_Button, false);
            SetPrivcate_IgnoreMarketplaceInstallButtonClicksCount(i_Button, 0);
            i_Button.PreviewMouseLeftButtonDown -= button_PreviewMouseLeftButtonDown;
            i_Button.MouseEnter -= button_MouseEnter;
        }

        /// <summary>
        /// Flag written by the install-button routine above; this file only sets it and never reads
        /// it.
        /// </summary>
        public static readonly DependencyProperty IgnoreMarketplaceInstallButtonClickProperty = DependencyProperty.RegisterAttached(
            "IgnoreMarketplaceInstallButtonClick", typeof(bool), s_ThisType);

        public static bool GetIgnoreMarketplaceInstallButtonClick(DependencyObject obj)
        {
            return (bool)obj.GetValue(IgnoreMarketplaceInstallButtonClickProperty);
        }

        public static void SetIgnoreMarketplaceInstallButtonClick(DependencyObject obj, bool value)
        {
            obj.SetValue(IgnoreMarketplaceInstallButtonClickProperty, value);
        }

        private static void IgnoreMarketplaceInstallButtonClickPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// Per-button press counter for button_PreviewMouseLeftButtonDown. It defaults to 0, and
        /// the routine above only writes 0 or 1 to it.
        /// </summary>
        public static readonly DependencyProperty Privcate_IgnoreMarketplaceInstallButtonClicksCountProperty = DependencyProperty.RegisterAttached(
            "Privcate_IgnoreMarketplaceInstallButtonClicksCount", typeof(int), s_ThisType);

        public static int GetPrivcate_IgnoreMarketplaceInstallButtonClicksCount(DependencyObject obj)
        {
            return (int)obj.GetValue(Privcate_IgnoreMarketplaceInstallButtonClicksCountProperty);
        }

        public static void SetPrivcate_IgnoreMarketplaceInstallButtonClicksCount(DependencyObject obj, int value)
        {
            obj.SetValue(Privcate_IgnoreMarketplaceInstallButtonClicksCountProperty, value);
        }
        private static void Private_IgnoreMarketplaceInstallButtonClicksCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// Another plain enum property with no callback; its default is the enum's default value.
        /// </summary>
        public static readonly DependencyProperty PlayerConnectionStateProperty = DependencyProperty.RegisterAttached("PlayerConnectionState", typeof(ePlayerConnectionState), s_ThisType);

        public static ePlayerConnectionState GetPlayerConnectionState(DependencyObject obj)
        {
            return (ePlayerConnectionState)obj.GetValue(PlayerConnectionStateProperty);
        }

        public static void SetPlayerConnectionState(DependencyObject obj, ePlayerConnectionState value)
        {
            obj.SetValue(PlayerConnectionStateProperty, value);
        }

        public static readonly DependencyProperty ManualGameDetectionViewStateProperty = DependencyProperty.RegisterAttached("ManualGameDetectionViewState", typeof(eManualGameDetectionViewState), s_ThisType);

        public static eManualGameDetectionViewState GetManualGameDetectionViewState(DependencyObject obj)
        {
            return (eManualGameDetectionViewState)obj.GetValue(ManualGameDetectionViewStateProperty);
        }

        public static void SetManualGameDetectionViewState(DependencyObject obj, eManualGameDetectionViewState value)
        {
            obj.SetValue(ManualGameDetectionViewStateProperty, value);
        }

        public static readonly DependencyProperty MyGamesViewStateProperty = DependencyProperty.RegisterAttached("MyGamesViewState", typeof(eMyGamesViewState), s_ThisType);

        public static eMyGamesViewState GetMyGamesViewState(DependencyObject obj)
        {
            return (eMyGamesViewState)obj.GetValue(MyGamesViewStateProperty);
        }

        public static void SetMyGamesViewState(DependencyObject obj, eMyGamesViewState value)
        {
            obj.SetValue(MyGamesViewStateProperty, value);
        }
    }
}
