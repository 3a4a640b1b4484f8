/*
 * Code-behind for the add-game window; it only loads its XAML content.
 */
namespace IxneVia.Client.Core.Windows
{
    public partial class WindowAddGame
    {
        public WindowAddGame()
        {
            InitializeComponent();
        }

    }
}
