using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using IxneVia.Client.Core.Managers;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// Tracks the windows added to it and tells how many of them are hidden; excluded windows do
    /// not count against AllHiddenButExluded.
    /// </summary>
    public class WindowVisibilityStateManager
    {
        private readonly List<Window> m_Windows = new List<Window>();
        private readonly HashSet<Window> m_Excluded = new HashSet<Window>();

        /// <summary>
        /// Raised when a tracked window is shown or hidden.
        /// </summary>
        public event Action<eWindowHiddenState> HiddenStateChanged;

        public void AddWindow(Window i_Window, bool i_Excluded = false)
        {
            if (i_Window == null || m_Windows.Contains(i_Window))
            {
                return;
            }

            m_Windows.Add(i_Window);
            if (i_Excluded)
            {
                m_Excluded.Add(i_Window);
            }

            i_Window.IsVisibleChanged += Window_IsVisibleChanged;
            i_Window.Closed += Window_Closed;
        }

        public eWindowHiddenState HiddenState
        {
            get
            {
                if (m_Windows.All(window => !window.IsVisible))
                {
                    return eWindowHiddenState.AllHidden;
                }

                if (m_Windows.All(window => !window.IsVisible || m_Excluded.Contains(window)))
                {
                    return eWindowHiddenState.AllHiddenButExluded;
                }

                return eWindowHiddenState.SomeVisible;
            }
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            HiddenStateChanged?.Invoke(HiddenState);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Window window = (Window)sender;
            window.IsVisibleChanged -= Window_IsVisibleChanged;
            window.Closed -= Window_Closed;
            m_Windows.Remove(window);
            m_Excluded.Remove(window);
            HiddenStateChanged?.Invoke(HiddenState);
        }
    }
}
