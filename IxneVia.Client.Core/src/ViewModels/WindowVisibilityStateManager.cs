using System;
using System.Collections.Generic;
using System.Linq;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// Tracks the windows added to it and tells how many of them are hidden; excluded windows do
    /// not count against AllHiddenButExluded.
    /// </summary>
    public class WindowVisibilityStateManager
    {
        private readonly List<IODKWindow> m_Windows = new List<IODKWindow>();
        private readonly HashSet<IODKWindow> m_Excluded = new HashSet<IODKWindow>();

        /// <summary>
        /// Raised when a tracked window is shown or hidden.
        /// </summary>
        public event Action<eWindowHiddenState> HiddenStateChanged;

        public void AddWindow(IODKWindow i_Window, bool i_Excluded = false)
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

            i_Window.WindowStateChanged += Window_WindowStateChanged;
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

        private void Window_WindowStateChanged(object sender, WindowStateChangedEventArgs e)
        {
            HiddenStateChanged?.Invoke(HiddenState);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            IODKWindow window = (IODKWindow)sender;
            window.WindowStateChanged -= Window_WindowStateChanged;
            window.Closed -= Window_Closed;
            m_Windows.Remove(window);
            m_Excluded.Remove(window);
            HiddenStateChanged?.Invoke(HiddenState);
        }
    }
}
