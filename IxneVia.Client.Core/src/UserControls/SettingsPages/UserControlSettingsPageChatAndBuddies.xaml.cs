/*
 * Code-behind for a settings page that only loads its XAML layout and adds no behaviour of its
 * own.
 */
namespace IxneVia.Client.Core.UserControls.SettingsPages
{
    /// <summary>
    /// Interaction logic for UserControlSettingsPageChatAndBuddies.xaml
    /// </summary>
    public partial class UserControlSettingsPageChatAndBuddies
    {

        public UserControlSettingsPageChatAndBuddies()
        {
            InitializeComponent();
        }
    }
}
