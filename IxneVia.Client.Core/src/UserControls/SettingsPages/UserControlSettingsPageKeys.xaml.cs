/*
 * Code-behind for the hotkey settings page, plus a template selector for its extension list. Each
 * time the page becomes visible, it asks the settings view model to refetch hotkeys. Toggling a
 * hotkey's checkbox pushes that hotkey to the overlay service, adding or updating it when enabled
 * and removing it when disabled. HotkeyExtensionSelector shows ItemTemplate only for
 * ExtensionWebApp items and an empty template for everything else.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using IxneVia.Client.BL;
using IxneVia.Client.BL.ObjectModel;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.Core.Utils;
using IxneVia.Client.Core.ViewModels;

namespace IxneVia.Client.Core.UserControls.SettingsPages
{
    /// <summary>
    /// Interaction logic for UserControlSettingsPageKeys.xaml
    /// </summary>
    public partial class UserControlSettingsPageKeys : UserControl
    {
        public UserControlSettingsPageKeys()
        {
            InitializeComponent();
            // The handler is subscribed only at run time, so the designer never runs the fetch.
            if (!UIHelper.IsInDesignTime)
            {
                IsVisibleChanged += UserControlSettingsPageKeys_IsVisibleChanged;
            }
		}

		private void UserControlSettingsPageKeys_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
            // NewValue is true only when the page becomes visible, so hiding it triggers nothing;
            // DataContext must be a WindowSettingsViewModel.
            if ((bool)e.NewValue)
            {
                ((WindowSettingsViewModel)DataContext).FetchIxneviaHotkeys();
			}
		}

		#region UIEvents

		private void ShowOWHotKey_MouseDown(object sender, MouseButtonEventArgs e)
		{
        }

        private void HotkeyEnabledCheckbox_OnChecked(object i_Sender, RoutedEventArgs i_E)
        {
            try
            {
                // The hotkey comes from the source of the checkbox's IsChecked binding, not from
                // the sender's DataContext.
                var bindingRsEnabled = BindingOperations.GetBindingExpression(
                (CheckBox)i_Sender,
                ToggleButton.IsCheckedProperty);
                // Items that are not IxneviaHotKey are ignored.
                if ((!(bindingRsEnabled.DataItem is IxneviaHotKey owHotKey)))
                {
                    return;
                }

                // Enabled hotkeys are added or updated in the overlay service and disabled ones
                // are removed. Any exception from the binding lookup or the service call is
                // swallowed.
                if (owHotKey.IsEnabled)
                {
                    LoginSession.Instance.OverlayService.AddOrUpdateHotKey(owHotKey);
                }
                else
                {
                    LoginSession.Instance.OverlayService.RemoveHotkey(owHotKey);
                }
            }
            catch
            {

            }
        }

		private void WindowHotKey_PreviewKeyDown(object sender, KeyEventArgs e)
		{
        }

        private void WindowHotKey_LostFocus(object sender, RoutedEventArgs e)
		{
        }

        private void WindowHotKey_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
        }

        private void WindowHotKey_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
        }

        private void WindowHotKey_GotFocus(object sender, RoutedEventArgs e)
		{
        }

        private void WindowHotKey_PreviewKeyUp(object sender, KeyEventArgs e)
		{
		}

        #endregion
    }

    internal class HotkeyExtensionSelector : DataTemplateSelector
    {
        public DataTemplate ItemTemplate { get; set; }

        /// <summary>
        /// One shared empty template serves every non-matching item, so those items render as
        /// nothing instead of falling back to WPF's default display for a null template.
        /// </summary>
        static DataTemplate kNullTemplate = new DataTemplate();

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item == null)
            {
                return kNullTemplate;
            }
            var type = item.GetType();
            // Accepts ExtensionWebApp itself or any subclass of it.
            if (type != typeof(ExtensionWebApp) && !type.IsSubclassOf(typeof(ExtensionWebApp)))
            {
                return kNullTemplate;
            }

            return ItemTemplate;
        }
    }
}
