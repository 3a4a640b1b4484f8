using System;
using System.Collections.Generic;
using System.Linq;
using IxneVia.Client.Core.ODKv2.Extensions;
using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core.ODKv2
{
    /// <summary>
    /// The open windows of one web app, its main window first; window events of the app go out
    /// through it to the app's pages and frames.
    /// </summary>
    public class ExtensionWindowHost
    {
        private readonly List<IODKWindow> m_Windows = new List<IODKWindow>();
        private IODKWindow m_MainWindow;

        /// <summary>
        /// Lock it while walking Windows.
        /// </summary>
        public object Sync { get; } = new object();

        public IEnumerable<IODKWindow> Windows => m_Windows;

        internal event EventHandler<InternalWindowEventArgs> onInternalWindowEvent;

        public IODKWindow GetMainWindow()
        {
            lock (Sync)
                return m_MainWindow;
        }

        public IODKWindow GetWindow(string i_WindowId)
        {
            lock (Sync)
                return m_Windows.FirstOrDefault(x => string.Equals(x.WindowID, i_WindowId, StringComparison.OrdinalIgnoreCase));
        }

        internal void AddWindow(IODKWindow i_Window, bool i_IsMain)
        {
            lock (Sync)
            {
                m_Windows.Remove(i_Window);
                m_Windows.Add(i_Window);
                if (i_IsMain || m_MainWindow == null)
                    m_MainWindow = i_Window;
            }
        }

        /// <summary>
        /// Returns whether any window is left.
        /// </summary>
        internal bool RemoveWindow(IODKWindow i_Window)
        {
            lock (Sync)
            {
                m_Windows.Remove(i_Window);
                if (m_MainWindow == i_Window)
                    m_MainWindow = null;
                return m_Windows.Count > 0;
            }
        }

        internal IODKWindow[] Snapshot()
        {
            lock (Sync)
                return m_Windows.ToArray();
        }

        /// <summary>
        /// Tells the pages of the window's app about a window event (state, size, ...). With
        /// i_Async the listeners run later on the window's dispatcher.
        /// </summary>
        public static void InvokeWindowEvent(IODKWindow i_Window, string i_EventName, object i_Args, bool i_Async)
        {
            ExtensionWindowHost host = (i_Window?.Extension as ExtensionWebApp)?.WindowHost;
            if (host == null)
                return;

            Action raise = () => host.onInternalWindowEvent?.Invoke(i_Window, new InternalWindowEventArgs(i_EventName, i_Args));
            if (i_Async && i_Window.Dispatcher != null)
                i_Window.Dispatcher.BeginInvoke(raise);
            else
                raise();
        }
    }
}
