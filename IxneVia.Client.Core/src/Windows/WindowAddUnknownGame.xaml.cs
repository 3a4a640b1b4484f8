using System.Windows;

namespace IxneVia.Client.Core.Windows
{
    /// <summary>
    /// Interaction logic for WindowAddUnknownGame.xaml
    /// </summary>
    public partial class WindowAddUnknownGame : WindowBase
    {
        /// <summary>
        /// Adds no behaviour beyond WindowBase; its markup declares no content.
        /// </summary>
        public WindowAddUnknownGame()
        {
            InitializeComponent();
        }
    }
}
