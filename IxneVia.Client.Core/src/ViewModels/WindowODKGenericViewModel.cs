using System;
using System.Windows;
using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// The view model of an app's window: its properties (OdkWindowProperties) and its state as
    /// the apps see it (normal, minimized, maximized, hidden, closed). The window follows the
    /// state the view model asks for.
    /// </summary>
    public class WindowODKGenericViewModel : BaseWindowViewModel
    {
        private static readonly Type s_ThisType = typeof(WindowODKGenericViewModel);

        public static readonly DependencyProperty IxneviaWindowStateProperty =
            DependencyProperty.Register("IxneviaWindowState", typeof(eOWWindowState), s_ThisType, new PropertyMetadata(eOWWindowState.Closed));

        private bool m_IsMinimized;

        public WindowODKGenericViewModel()
            : base(nameof(WindowODKGeneric))
        {
            WindowProperties = new OdkWindowProperties();
            CloseWindowSequence = eCloseWindowSequence.Close;
        }

        public WindowODKGenericViewModel(string i_WindowID, WindowConfiguration i_WindowConfiguration)
            : this()
        {
            InitializeViewModelProperties(i_WindowID, i_WindowConfiguration);
        }

        public string WindowID { get; private set; }

        public WindowConfiguration WindowConfiguration { get; private set; }

        public OdkWindowProperties OdkWindowProperties => (OdkWindowProperties)WindowProperties;

        private string m_WindowStyle;

        /// <summary>
        /// The key of the style the window takes (e.g. "StyleWindowTransparent" for a window with
        /// no chrome); null for the window's own. Set before the window is first shown: the window
        /// takes the style when it changes.
        /// </summary>
        public string WindowStyle
        {
            get { return m_WindowStyle; }
            set
            {
                m_WindowStyle = value;
                OnPropertyChanged(nameof(WindowStyle));
            }
        }

        public eOWWindowState IxneviaWindowState
        {
            get { return (eOWWindowState)GetValue(IxneviaWindowStateProperty); }
            set { SetValue(IxneviaWindowStateProperty, value); }
        }

        public void InitializeViewModelProperties(string i_WindowID, WindowConfiguration i_WindowConfiguration = null)
        {
            WindowID = i_WindowID;
            WindowConfiguration = i_WindowConfiguration ?? new WindowConfiguration(i_WindowID);
        }

        public void Minimize()
        {
            m_IsMinimized = true;
            RefreshIxneviaWindowState();
        }

        public void Unminimize()
        {
            m_IsMinimized = false;
            WindowProperties.Visibility = Visibility.Visible;
            RefreshIxneviaWindowState();
        }

        public void HideWindow()
        {
            WindowProperties.Visibility = Visibility.Hidden;
            RefreshIxneviaWindowState();
        }

        /// <summary>
        /// Called by the window when it shows, is minimized or restored by the user, or closes.
        /// </summary>
        internal void OnWindowStateChanged(bool i_IsMinimized, bool i_IsVisible)
        {
            m_IsMinimized = i_IsMinimized;
            WindowProperties.Visibility = i_IsVisible ? Visibility.Visible : Visibility.Hidden;
            RefreshIxneviaWindowState();
        }

        internal void OnWindowClosed()
        {
            IxneviaWindowState = eOWWindowState.Closed;
        }

        /// <summary>
        /// Sets the state from the properties: hidden, minimized, maximized or normal. A closed
        /// window stays closed.
        /// </summary>
        public void RefreshIxneviaWindowState()
        {
            if (IxneviaWindowState == eOWWindowState.Closed && WindowProperties.Visibility != Visibility.Visible)
            {
                return;
            }

            if (WindowProperties.Visibility != Visibility.Visible)
            {
                IxneviaWindowState = eOWWindowState.Hidden;
            }
            else if (m_IsMinimized)
            {
                IxneviaWindowState = eOWWindowState.Minimized;
            }
            else if (WindowProperties.IsMaximized)
            {
                IxneviaWindowState = eOWWindowState.Maximized;
            }
            else
            {
                IxneviaWindowState = eOWWindowState.Normal;
            }
        }
    }
}
