/*
 * Code-behind for the support settings page. It asks the settings view model to set the channel
 * each time the page becomes visible, and it pushes the channel text box value when Return is
 * released. Both calls swallow any exception.
 */
using System;
using System.Windows;
using System.Windows.Input;
using IxneVia.Client.Core.Utils;
using IxneVia.Client.Core.ViewModels;

namespace IxneVia.Client.Core.UserControls.SettingsPages
{
    public partial class UserControlSettingsPageSupport
    {
        public UserControlSettingsPageSupport()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Does nothing in the designer or when the page is being hidden.
        /// </summary>
        private void UserControlSettingsPageSupport_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (UIHelper.IsInDesignTime)
            {
                return;
            }

            if ((bool)e.NewValue == false)
            {
                return;
            }
            
            try
            {
                ((WindowSettingsViewModel)DataContext).SetChannel();
            }
            catch(Exception)
            {
            }
        }

        public void tbChannelName_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // This runs on key up, so each release of Return sends the current text once.
            if (e.Key == Key.Return) // if enter key pressed.
            {
                try
                {

                    ((WindowSettingsViewModel)DataContext).SetChannelUpdated(this.tbChannelName.Text);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
