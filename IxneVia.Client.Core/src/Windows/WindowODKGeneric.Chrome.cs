using System;
using System.Windows;
using System.Windows.Interop;

namespace IxneVia.Client.Core.Windows
{
    public partial class WindowODKGeneric
    {
        public static readonly DependencyProperty ButtonMinimizeVisibilityProperty =
            DependencyProperty.Register("ButtonMinimizeVisibility", typeof(Visibility), typeof(WindowODKGeneric), new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty ButtonMaximizeVisibilityProperty =
            DependencyProperty.Register("ButtonMaximizeVisibility", typeof(Visibility), typeof(WindowODKGeneric), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Whether the window's title bar shows its minimize button (the app's showMinimize).
        /// </summary>
        public Visibility ButtonMinimizeVisibility
        {
            get { return (Visibility)GetValue(ButtonMinimizeVisibilityProperty); }
            set { SetValue(ButtonMinimizeVisibilityProperty, value); }
        }

        /// <summary>
        /// Whether the window's title bar shows its maximize button (the app's showMaximize).
        /// </summary>
        public Visibility ButtonMaximizeVisibility
        {
            get { return (Visibility)GetValue(ButtonMaximizeVisibilityProperty); }
            set { SetValue(ButtonMaximizeVisibilityProperty, value); }
        }

        /// <summary>
        /// Set before the window is shown: the window is drawn without the graphics card.
        /// </summary>
        public bool ForceSoftwareRendering { get; set; }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            if (ForceSoftwareRendering && PresentationSource.FromVisual(this) is HwndSource source)
            {
                source.CompositionTarget.RenderMode = RenderMode.SoftwareOnly;
            }
        }
    }
}
