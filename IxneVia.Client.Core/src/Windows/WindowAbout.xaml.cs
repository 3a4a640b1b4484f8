/*
 * Code-behind for a simple window that builds its XAML content and closes itself when its button's
 * click handler runs.
 */
using System.Windows;
using System.Windows.Controls;

namespace IxneVia.Client.Core.Windows
{
    /// <summary>
    /// Interaction logic for WindowAbout.xaml
    /// </summary>
    public partial class WindowAbout : WindowBase
    {
        

        public WindowAbout()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.CloseWindow();
        }
    }
}
