/*
 * Connects a WPF window to its WindowProperties so that other code can read and set the window
 * rectangle through WindowProperties.WindowRectConnection. The constructor subscribes to the
 * window's events and installs the get/set delegates. Reads return a cached rectangle that only
 * accepts positions not pushed too far off-screen. Location and size events keep that cache
 * current, and changes to the actual size reapply anchoring through the window's view model. On
 * Closing, settings are saved first, then every delegate, binding and handler set up here is
 * removed.
 */
using System;
using IxneVia.BL.Interfaces.ObjectModel;
using System.Windows;
using System.Windows.Data;
using IxneVia.Client.Core.Actions;
using IxneVia.Client.Core.ViewModels;

namespace IxneVia.Client.Core.Managers
{
    using System.ComponentModel;
    using IxneVia.Client.Core.Windows;
    using IxneVia.Client.CommonUtils.Logging;

    internal class WindowConnectionHelper
    {
        #region Members

        /// <summary>
        /// Shared by all instances; used only to log window closing.
        /// </summary>
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        private Window m_Window;
        private WindowProperties m_WindowProperties;
        /// <summary>
        /// ActualWidth and ActualHeight have no CLR change events, so these descriptors are used
        /// with AddValueChanged; the same instances are used for RemoveValueChanged on closing.
        /// </summary>
        private DependencyPropertyDescriptor m_dpdActualWidth = DependencyPropertyDescriptor.FromProperty(Window.ActualWidthProperty, typeof(Window));
        private DependencyPropertyDescriptor m_dpdActualHeight = DependencyPropertyDescriptor.FromProperty(Window.ActualHeightProperty, typeof(Window));
        /// <summary>
        /// Last accepted position and size, returned by the get delegate. Rect is a struct, so
        /// callers receive a copy. It starts as a zero rectangle until the window first reports a
        /// rect.
        /// </summary>
        private Rect m_CachedWindowRect = new Rect();

        #endregion // Members

        #region Ctor

        public WindowConnectionHelper(Window i_Window, WindowProperties i_WindowProperties)
        {
            m_Window = i_Window;
            m_WindowProperties = i_WindowProperties;

            // Listen to changes to the actual size of the window, so that anchoring can be reapplied.
            m_dpdActualWidth.AddValueChanged(i_Window, ActualSizeChanged);
            m_dpdActualHeight.AddValueChanged(i_Window, ActualSizeChanged);

            m_Window.LocationChanged += m_Window_LocationChanged;
            m_Window.SizeChanged += m_Window_SizeChanged;
            // Both delegates are assigned before ValidForUse is set, so a consumer that checks the
            // flag finds them in place.
            m_WindowProperties.WindowRectConnection.GetWindowRect = WindowRectConnection_GetWindowRect;
            m_WindowProperties.WindowRectConnection.SetWindowRect = WindowRectConnection_SetWindowRect;
            m_WindowProperties.WindowRectConnection.ValidForUse = true;

            // The Closing handler undoes everything registered above.
            m_Window.Closing += m_Window_Closing;
        }

        #endregion Ctor

        #region GetWindowRect & SetWindowRect

        /// <summary>
        /// Refreshes the cache from the live window, but only when X and Y are no further left or
        /// up than minus the window's actual size. For example, a window 300 wide at X = -250 is
        /// accepted (-250 &gt;= -300), while X = -350 is not, so the last good rect is returned
        /// instead.
        /// </summary>
        private Rect WindowRectConnection_GetWindowRect()
        {
            Rect calculatedWindowRect = CommonWindowsManager.GetWindowRect(m_Window);

            if (calculatedWindowRect.X >= -m_Window.ActualWidth &&
                calculatedWindowRect.Y >= -m_Window.ActualHeight)
            {
                // We do not want to allow users to save their overlay outside of the screen
                m_CachedWindowRect.X = calculatedWindowRect.X;
                m_CachedWindowRect.Y = calculatedWindowRect.Y;
                m_CachedWindowRect.Width = calculatedWindowRect.Width;
                m_CachedWindowRect.Height = calculatedWindowRect.Height;
            }

            return m_CachedWindowRect;
        }

        /// <summary>
        /// The move or resize this causes raises LocationChanged and SizeChanged, which refresh the
        /// cache.
        /// </summary>
        private void WindowRectConnection_SetWindowRect(Rect i_Rect)
        {
            CommonWindowsManager.SetWindowRect(m_Window, i_Rect);
        }

        #endregion GetWindowRect & SetWindowRect

        #region Events

        /// <summary>
        /// Width and height are cached without the off-screen check that applies to position.
        /// </summary>
        private void m_Window_SizeChanged(object i_Sender, SizeChangedEventArgs i_Args)
        {
            // I will use this case only to update the cache, the change was already made by resizing the window itself
            Rect calculatedWindowRect = CommonWindowsManager.GetWindowRect(m_Window);
            m_CachedWindowRect.Width = calculatedWindowRect.Width;
            m_CachedWindowRect.Height = calculatedWindowRect.Height;
        }

        /// <summary>
        /// Applies the same off-screen bound as the get delegate; a position beyond it leaves the
        /// cached X and Y unchanged.
        /// </summary>
        private void m_Window_LocationChanged(object i_Sender, EventArgs i_Args)
        {
            // I will use this case only to update the cache, the change was already made by moving the window itself
            Rect calculatedWindowRect = CommonWindowsManager.GetWindowRect(m_Window);

            if (calculatedWindowRect.X >= -m_Window.ActualWidth &&
                calculatedWindowRect.Y >= -m_Window.ActualHeight)
            {
                // We do not want to allow users to save their overlay outside of the screen
                m_CachedWindowRect.X = calculatedWindowRect.X;
                m_CachedWindowRect.Y = calculatedWindowRect.Y;
            }
        }

        /// <summary>
        /// Anchoring code.
        /// </summary>
        void ActualSizeChanged(object i_Sender, EventArgs i_Args)
        {
            // Windows that are not WindowBase, or whose DataContext is not a BaseWindowViewModel,
            // are ignored. Anchoring uses the view model's WindowProperties, not
            // m_WindowProperties.
            WindowBase currentWindow = i_Sender as WindowBase;
            if (currentWindow == null)
                return;

            BaseWindowViewModel viewModel = currentWindow.DataContext as BaseWindowViewModel;
            if (viewModel != null)
            {
                viewModel.WindowProperties.ReapplyAnchroing();
            }
        }

        void m_Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Settings are saved before the connection is torn down below.
            s_Logger.LogVerbose("Closing window '{0}'", m_Window.Name);

            m_WindowProperties.SaveToSettings();

            // Remove handlers, clear connections
            m_WindowProperties.WindowRectConnection.ValidForUse = false;
            m_WindowProperties.WindowRectConnection.SetWindowRect = null;
            m_WindowProperties.WindowRectConnection.GetWindowRect = null;
            // Removes any binding on the window's Visibility.
            BindingOperations.ClearBinding(m_Window, UIElement.VisibilityProperty);
            m_dpdActualWidth.RemoveValueChanged(m_Window, ActualSizeChanged);
            m_dpdActualHeight.RemoveValueChanged(m_Window, ActualSizeChanged);

            m_Window.LocationChanged -= m_Window_LocationChanged;
            m_Window.SizeChanged -= m_Window_SizeChanged;
            // The handler unsubscribes itself last, so the helper keeps no handlers on the window.
            m_Window.Closing -= m_Window_Closing;
        }
        #endregion
    }
}
