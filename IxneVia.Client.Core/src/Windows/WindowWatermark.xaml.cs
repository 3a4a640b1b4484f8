/*
 * Shows a watermark window that stays out of the taskbar and Alt+Tab. The constructor loads the
 * XAML and sets the ID, and once the native source exists the handler asks CommonWindowsManager to
 * remove it.
 */
using System.Diagnostics.CodeAnalysis;
using IxneVia.Client.Core.Managers;

namespace IxneVia.Client.Core.Windows
{
    /// <summary>
    /// Interaction logic for WindowWatermark.xaml
    /// </summary>
    public partial class WindowWatermark : WindowBase
    {
        static readonly System.Type s_thisType = typeof(WindowWatermark);

        public WindowWatermark(string i_WindowID) : base()
        {
            InitializeComponent();
            WindowID = i_WindowID;

            SourceInitialized += WindowWatermark_SourceInitialized;
        }

        void WindowWatermark_SourceInitialized(object sender, System.EventArgs e)
        {
            CommonWindowsManager.RemoveWindowFromTaskBarAndAltTab(this);
        }
    }
}
