/*
 * Hooks the view model's WndProc3rdPartyApp into this window's native message loop once the window
 * has loaded.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using IxneVia.Client.Core.ViewModels;

namespace IxneVia.Client.Core.Windows
{
    /// <summary>
    /// Interaction logic for WindowVentrilo.xaml
    /// </summary>
    public partial class WindowVentrilo : WindowBase
    {
        static Type s_thisType = typeof(WindowVentrilo);

        public WindowVentrilo()
        {
            InitializeComponent();
        }

        private void window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The HwndSource exists only after the window has a native handle, which is why the
            // hook is added in Loaded rather than in the constructor.
            HwndSource mainWindowSrc = PresentationSource.FromVisual(this) as HwndSource;
            mainWindowSrc.AddHook((DataContext as BaseWindowViewModel).WndProc3rdPartyApp);
        }
    }
}
