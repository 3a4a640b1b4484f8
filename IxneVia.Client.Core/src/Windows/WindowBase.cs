using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using IxneVia.Client.CommonUtils.Utils.Taskbar;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.ViewModels;

namespace IxneVia.Client.Core.Windows
{
    /// <summary>
    /// Base of the client's windows: the window id the window managers find it by, the link to its
    /// BaseWindowViewModel (the view model's close command hides or closes the window), the
    /// clean-up when it closes, and the view audit when it is shown.
    /// </summary>
    public partial class WindowBase : Window
    {
        private BaseWindowViewModel m_ViewModel;

        public WindowBase()
        {
            DataContextChanged += WindowBase_DataContextChanged;
            IsVisibleChanged += WindowBase_IsVisibleChanged;
            Loaded += (sender, e) => OnLoaded();
        }

        /// <summary>
        /// The id that tells apart several windows of one type; null for a single-instance window.
        /// </summary>
        public string WindowID { get; set; }

        public string WindowIDAsString
        {
            get { return WindowID; }
            set { WindowID = value; }
        }

        /// <summary>
        /// The name the window's views are audited under; the type name when not set.
        /// </summary>
        public string AuditingKey { get; set; }

        /// <summary>
        /// True once the window has closed; a closed window cannot be shown again.
        /// </summary>
        public bool IsClosed { get; private set; }

        /// <summary>
        /// The window's view model, when its DataContext is one.
        /// </summary>
        public BaseWindowViewModel BaseWindowVM
        {
            get { return m_ViewModel; }
        }

        /// <summary>
        /// Whether the window applies its view model's WindowProperties to itself when it gets the
        /// view model; false where the view model drives the window itself.
        /// </summary>
        protected virtual bool ShouldSetWindowPropertiesByWindow => true;

        /// <summary>
        /// Hides the window; the view model's Hide sequence ends here.
        /// </summary>
        public virtual void HideWindow()
        {
            Hide();
        }

        /// <summary>
        /// Ends the window as its close button does (see CloseWindowCommandExecuted).
        /// </summary>
        public void CloseWindow()
        {
            CloseWindowCommandExecuted();
        }

        /// <summary>
        /// Fades the window out, then closes it.
        /// </summary>
        public void FadedClose()
        {
            fadeOut(Close);
        }

        /// <summary>
        /// Shows the window and fades it in.
        /// </summary>
        public void FadedShow()
        {
            BeginAnimation(OpacityProperty, null);
            Opacity = 0;
            Show();
            DoubleAnimation fade = new DoubleAnimation(1, new Duration(TimeSpan.FromMilliseconds(200)));
            fade.Completed += (sender, e) =>
            {
                BeginAnimation(OpacityProperty, null);
                Opacity = 1;
            };
            BeginAnimation(OpacityProperty, fade);
        }

        /// <summary>
        /// Fades the window out, then hides it; it is opaque again when shown next.
        /// </summary>
        public void FadedHide()
        {
            fadeOut(() =>
            {
                HideWindow();
                BeginAnimation(OpacityProperty, null);
            });
        }

        /// <summary>
        /// Makes the window fill the screen.
        /// </summary>
        public void MaximizeWindow()
        {
            WindowState = WindowState.Maximized;
        }

        private void fadeOut(Action i_Then)
        {
            DoubleAnimation fade = new DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(200)));
            fade.Completed += (sender, e) => i_Then();
            BeginAnimation(OpacityProperty, fade);
        }

        /// <summary>
        /// Ends the window as its view model's close command asks: hidden or closed, by the view
        /// model's CloseWindowSequence.
        /// </summary>
        protected virtual void CloseWindowCommandExecuted()
        {
            if (m_ViewModel != null && m_ViewModel.CloseWindowSequence == eCloseWindowSequence.Hide)
            {
                HideWindow();
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Releases what the window holds; runs once, when the window has closed.
        /// </summary>
        protected virtual void CleanUp()
        {
            m_ViewModel?.DoCleanUp();
        }

        /// <summary>
        /// How the window shows in the taskbar; null keeps the window's own title and icon.
        /// </summary>
        protected virtual TaskbarWindowOptions GetWindowTaskbarOptions()
        {
            return null;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            hookWindowMessages();
            TaskbarWindowOptions options = GetWindowTaskbarOptions();
            if (options == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(Title) && !string.IsNullOrEmpty(options.Name))
            {
                Title = options.Name;
            }

            if (!string.IsNullOrEmpty(options.IconPath) && File.Exists(options.IconPath))
            {
                Icon = BitmapFrame.Create(new Uri(options.IconPath, UriKind.Absolute));
            }
        }

        /// <summary>
        /// Called when the window moved; windows that track their screen override it.
        /// </summary>
        protected virtual void UpdateWindowScreen()
        {
        }

        /// <summary>
        /// Whether input in this window counts as user activity.
        /// </summary>
        protected virtual bool WindowReportAsUserActive()
        {
            return true;
        }

        /// <summary>
        /// Called when a drag of the window ends.
        /// </summary>
        protected virtual void OnDragCompleted()
        {
        }

        /// <summary>
        /// Raised when a drag started by StartDragWindow ends.
        /// </summary>
        public event DragEvent DragCompleted;

        /// <summary>
        /// Drags the window with the mouse (the left button must be down); when the drag ends,
        /// OnDragCompleted runs and DragCompleted is raised. False when no drag could start.
        /// </summary>
        public bool StartDragWindow()
        {
            m_InitialWindowLeft = Left;
            m_InitialWindowTop = Top;
            IsDragging = true;
            DragStarted?.Invoke(this, new System.Windows.Controls.Primitives.DragStartedEventArgs(0, 0));
            try
            {
                DragMove();
            }
            catch (InvalidOperationException)
            {
                IsDragging = false;
                return false;
            }

            CompleteDrag();
            return true;
        }

        /// <summary>
        /// Ends a drag in progress: OnDragCompleted runs and DragCompleted is raised with how far
        /// the window moved.
        /// </summary>
        public void CompleteDrag()
        {
            if (!IsDragging)
            {
                return;
            }

            IsDragging = false;
            OnDragCompleted();
            DragCompleted?.Invoke(this, new System.Windows.Controls.Primitives.DragCompletedEventArgs(Left - m_InitialWindowLeft, Top - m_InitialWindowTop, false));
        }

        /// <summary>
        /// A thumb in the window's content drags the window: the window moves with the thumb's
        /// drag, and the drag's end completes it as StartDragWindow's does.
        /// </summary>
        public void HookWindowDragLogicToThumb(System.Windows.Controls.Primitives.Thumb i_Thumb)
        {
            i_Thumb.DragStarted += (sender, e) =>
            {
                m_InitialWindowLeft = Left;
                m_InitialWindowTop = Top;
                IsDragging = true;
                DragStarted?.Invoke(this, e);
            };
            i_Thumb.DragDelta += (sender, e) =>
            {
                Left += e.HorizontalChange;
                Top += e.VerticalChange;
            };
            i_Thumb.DragCompleted += (sender, e) => CompleteDrag();
        }

        /// <summary>
        /// Takes the window's position, size and opacity from its view model's WindowProperties,
        /// where they are set.
        /// </summary>
        protected void initializeViewModelProperties()
        {
            WindowProperties properties = m_ViewModel?.WindowProperties;
            if (properties == null)
            {
                return;
            }

            if (!double.IsNaN(properties.Width) && !double.IsNaN(properties.Height))
            {
                Width = properties.Width;
                Height = properties.Height;
            }

            if (!double.IsNaN(properties.Left) && !double.IsNaN(properties.Top))
            {
                Left = properties.Left;
                Top = properties.Top;
            }

            Opacity = properties.Opacity;
            properties.ReapplyAnchroing();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (e.Cancel)
            {
                return;
            }

            IsClosing = true;

            m_ViewModel?.OnWindowClosing();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            IsClosed = true;
            CleanUp();
            if (m_ViewModel != null)
            {
                m_ViewModel.CloseRequested -= ViewModel_CloseRequested;
            }
        }

        private void WindowBase_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (m_ViewModel != null)
            {
                m_ViewModel.CloseRequested -= ViewModel_CloseRequested;
            }

            m_ViewModel = e.NewValue as BaseWindowViewModel;
            followODKViewModel(e.OldValue, e.NewValue);
            if (m_ViewModel != null)
            {
                m_ViewModel.CloseRequested += ViewModel_CloseRequested;
                // The helper keeps the view model's WindowProperties connected to this window
                // until the window closes.
                new WindowConnectionHelper(this, m_ViewModel.WindowProperties);
                if (ShouldSetWindowPropertiesByWindow)
                {
                    initializeViewModelProperties();
                }
            }
        }

        /// <summary>
        /// An app's window follows its view model's state (WindowBase.ODKViewModel.cs).
        /// </summary>
        partial void followODKViewModel(object i_OldDataContext, object i_NewDataContext);

        private void ViewModel_CloseRequested()
        {
            CloseWindowCommandExecuted();
        }

        private void WindowBase_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                CommonWindowsManager.AuditWindowView(AuditingKey ?? GetType().Name);
            }
        }
    }
}
