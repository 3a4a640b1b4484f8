using System;
using System.Windows;
using System.Windows.Threading;

namespace IxneVia.Client.BL.Framework
{
    /// <summary>
    /// Runs code on the GUI (dispatcher) thread of the application. Without a WPF application
    /// (a service or a test) the code runs on the calling thread.
    /// </summary>
    public static class RunOnGUI
    {
        private static Dispatcher GuiDispatcher
        {
            get { return Application.Current?.Dispatcher; }
        }

        /// <summary>
        /// Runs the action on the GUI thread and waits for it.
        /// </summary>
        public static void RunGUI(Action i_Action)
        {
            Dispatcher dispatcher = GuiDispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                i_Action();
                return;
            }

            dispatcher.Invoke(i_Action);
        }

        /// <summary>
        /// Queues the action on the GUI thread and returns at once.
        /// </summary>
        public static void RunGUIAsync(Action i_Action, DispatcherPriority i_Priority = DispatcherPriority.Normal, bool showError = true)
        {
            Dispatcher dispatcher = GuiDispatcher;
            if (dispatcher == null)
            {
                i_Action();
                return;
            }

            dispatcher.BeginInvoke(i_Action, i_Priority);
        }

        /// <summary>
        /// Queues the action on the GUI thread; an exception it throws is caught and handed to
        /// ErrorOccurred (when showError is set) instead of reaching the dispatcher.
        /// </summary>
        public static void RunGUIAsyncWithError(Action i_Action, DispatcherPriority i_Priority = DispatcherPriority.Normal, bool showError = true)
        {
            RunGUIAsync(() => runCatching(i_Action, null, showError), i_Priority);
        }

        /// <summary>
        /// Queues the action on the GUI thread; an exception it throws goes to i_OnError.
        /// </summary>
        public static void RunGUIAsyncWithError(Action i_Action, Action<Exception> i_OnError, DispatcherPriority i_Priority = DispatcherPriority.Normal)
        {
            RunGUIAsync(() => runCatching(i_Action, i_OnError, false), i_Priority);
        }

        /// <summary>
        /// Raised with each exception caught by RunGUIAsyncWithError when the caller asked for the
        /// error to be shown; the UI layer shows it.
        /// </summary>
        public static event Action<Exception> ErrorOccurred;

        private static void runCatching(Action i_Action, Action<Exception> i_OnError, bool i_ShowError)
        {
            try
            {
                i_Action();
            }
            catch (Exception ex)
            {
                i_OnError?.Invoke(ex);
                if (i_ShowError)
                {
                    ErrorOccurred?.Invoke(ex);
                }
            }
        }
    }
}
