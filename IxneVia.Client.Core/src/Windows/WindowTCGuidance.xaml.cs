/*
 * Guidance window kept off the taskbar and out of Alt+Tab once loaded, and maximized each time it
 * is shown.
 */
using IxneVia.Client.Core.Managers;
using System;
using System.Windows;

namespace IxneVia.Client.Core.Windows
{
	/// <summary>
	/// Interaction logic for WindowTCGuidance.xaml
	/// </summary>
	public partial class WindowTCGuidance : WindowBase
	{
        private static readonly Type s_ThisType = typeof(WindowTCGuidance);

        public WindowTCGuidance()
        {
            InitializeComponent();

            IsVisibleChanged += WindowTCGuidance_IsVisibleChanged;
            Loaded += WindowTCGuidance_Loaded;
        }

        private void WindowTCGuidance_Loaded(object sender, RoutedEventArgs e)
        {
            CommonWindowsManager.RemoveWindowFromTaskBarAndAltTab(this);
        }

        /// <summary>
        /// Acts only when the window turns visible; hiding it does nothing.
        /// </summary>
        public void WindowTCGuidance_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                MaximizeWindow();
            }
        }
	}
}
