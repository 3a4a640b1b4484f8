/*
 * Hosts the chat tabs of a window whose DataContext is a ChatRoomViewModel. The constructor sets
 * up a taskbar item whose progress state is bound to the view model's ProgressStateIndicator, then
 * wires window events. Key presses, mouse presses and activation reset that indicator to None.
 * Visibility and keyboard-focus changes are passed on to the view model. The window closes itself
 * when the tab control's current item changes and no tabs remain.
 */
using System.Windows;
using System.Windows.Input;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Controls;
using IxneVia.BL.Interfaces.ObjectModel;
using System;
using System.Windows.Controls;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Utils;
using System.Windows.Shell;
using System.Windows.Data;

namespace IxneVia.Client.Core.Windows
{
    /// <summary>
    /// Interaction logic for WindowChat.xaml
    /// </summary>
    public partial class WindowChat : WindowBase
    {
        static readonly ILogger s_Logger = LogHelper.GetLogger();

        public WindowChat()
        {
            InitializeComponent();

            // In the designer the method returns early, so no taskbar item or event handler is
            // created and no view model is needed.
            if (UIHelper.IsInDesignTime)
                return;

            tryInitializeTaskbarShellIntegration();
            ChatTabControl.Items.CurrentChanged += Items_CurrentChanged;
            IsVisibleChanged += WindowChat_IsVisibleChanged;
            IsKeyboardFocusWithinChanged += WindowChat_IsKeyboardFocusWithinChanged;
            Activated += WindowChat_Activated;
            this.PreviewMouseDown += WindowChat_PreviewMouseDown;
            this.PreviewKeyDown += WindowChat_PreviewKeyDown;
        }

        private void tryInitializeTaskbarShellIntegration()
        {
            try
            {
                var taskbarItemInfo = new TaskbarItemInfo();

                /* This line, believe it or not, makes the Thumbnail work at all, (lol)... */
                taskbarItemInfo.ProgressValue = 1.0; /* This just needs to be 1.0, the real value is bound within the ViewModel */

                /* Don't know how this magically finds the DataContext, but it does, and this is required */
                var notification = new Binding("ProgressStateIndicator");
                // The binding names no source, so it is resolved against the data context the
                // taskbar item reaches once it is assigned to the window's TaskbarItemInfo below.
                BindingOperations.SetBinding(taskbarItemInfo, TaskbarItemInfo.ProgressStateProperty, notification);

                // Assigned only after the item is fully set up; if any step throws, the failure is
                // logged, the window keeps no taskbar info and construction continues.
                TaskbarItemInfo = taskbarItemInfo;
            }
            catch (Exception ex)
            {
                s_Logger.HandleCatch(ex, "Unable to initialize chat window taskbar info");
            }
        }

        /// <summary>
        /// These are Preview events, so the indicator is cleared even when a child control handles
        /// the key or mouse press.
        /// </summary>
        private void WindowChat_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            /* Remove the visual notification */
            ChatViewModel.ProgressStateIndicator = TaskbarItemProgressState.None;
        }

        private void WindowChat_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            /* Remove the visual notification */
            ChatViewModel.ProgressStateIndicator = TaskbarItemProgressState.None;
        }

        private void WindowChat_Activated(object sender, EventArgs e)
        {
            /* Remove the visual notification */
            ChatViewModel.ProgressStateIndicator = TaskbarItemProgressState.None;
        }

        private void WindowChat_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is a boxed bool, true when the window has just become visible.
            bool newValue = (bool)e.NewValue;
            ChatViewModel.HandleWindowVisibilityChanged(newValue);
        }

        private void WindowChat_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ChatViewModel.HandleWindowFocusChanged((bool)e.NewValue);
        }

        /// <summary>
        /// Returns null when the DataContext is missing or is not a ChatRoomViewModel.
        /// </summary>
        public ChatRoomViewModel ChatViewModel
        {
            get
            {
                return DataContext as ChatRoomViewModel;
            }
        }
        void Items_CurrentChanged(object sender, EventArgs e)
        {
            // Closing the window when the count reaches zero means removing the last tab also
            // closes the window.
            if (this.ChatTabControl.Items.Count == 0)
            {
                Close();
            }
        }

        /// <summary>
        /// Always true, so the close action is never disabled by this check.
        /// </summary>
        bool handleCloseButtonClickedCanExecute
        {
            get
            {
                return true;
            }
        }

        protected override void CleanUp()
        {
            // This override detaches only the keyboard-focus handler before the base cleanup.
            this.IsKeyboardFocusWithinChanged -= WindowChat_IsKeyboardFocusWithinChanged;
            base.CleanUp();
        }
    }
}
