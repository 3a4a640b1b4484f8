using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.Core.Commands;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// Base of the window view models: the window's name, how its close command ends the window
    /// (hide or close), its position, (the promo layer area it can show is in BaseWindowViewModel.Promo.cs).
    /// </summary>
    public partial class BaseWindowViewModel : DependencyObject, INotifyPropertyChanged
    {
        
        /// <summary>
        /// The window's name is taken from the view model's type (WindowLoginViewModel: WindowLogin).
        /// </summary>
        public BaseWindowViewModel()
            : this(null)
        {
            WindowName = GetType().Name.Replace("ViewModel", string.Empty);
        }

        public BaseWindowViewModel(string i_WindowName)
            : this(i_WindowName, false)
        {
        }

        public BaseWindowViewModel(string i_WindowName, bool i_IsMutable)
        {
            WindowName = i_WindowName;
            IsMutable = i_IsMutable;
            CloseWindowSequence = eCloseWindowSequence.Hide;
            CloseWindowCommand = new RelayCommand(param => OnWindowClosingByCommand());
        }

        public string WindowName { get; private set; }

        /// <summary>
        /// Raised for view model properties that are not dependency properties.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string i_PropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(i_PropertyName));
        }

        /// <summary>
        /// A mutable window gets no shadow.
        /// </summary>
        public bool IsMutable { get; private set; }

        /// <summary>
        /// Whether the close command hides the window (the default) or closes it.
        /// </summary>
        public eCloseWindowSequence CloseWindowSequence { get; set; }

        public ICommand CloseWindowCommand { get; private set; }

        public static readonly DependencyProperty WindowContentStateProperty =
            DependencyProperty.Register("WindowContentState", typeof(eWindowContentState), typeof(BaseWindowViewModel), new PropertyMetadata(eWindowContentState.NormalState));

        /// <summary>
        /// What the window shows: its content, a sign-in, or an error.
        /// </summary>
        public eWindowContentState WindowContentState
        {
            get { return (eWindowContentState)GetValue(WindowContentStateProperty); }
            set { SetValue(WindowContentStateProperty, value); }
        }

        /// <summary>
        /// Raised when the view model asks its window to end (hide or close, by CloseWindowSequence).
        /// </summary>
        public event Action CloseRequested;

        /// <summary>
        /// Position, size, opacity and visibility of the window.
        /// </summary>
        public WindowProperties WindowProperties { get; protected set; } = new WindowProperties();

        /// <summary>
        /// Sees the messages of a window that hosts a third-party program; a view model that
        /// handles them overrides it.
        /// </summary>
        public virtual IntPtr WndProc3rdPartyApp(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            return IntPtr.Zero;
        }

        /// <summary>
        /// Asks the window to end, as its close command does.
        /// </summary>
        public void Close()
        {
            CloseRequested?.Invoke();
        }

        internal virtual void OnWindowClosingByCommand()
        {
            Close();
        }

        /// <summary>
        /// Called by the window when it is closing.
        /// </summary>
        internal virtual void OnWindowClosing()
        {
            onViewAreaClosing();
        }

        /// <summary>
        /// The window is closing: the promo layer part tells the promo manager when a message was
        /// left without interaction.
        /// </summary>
        partial void onViewAreaClosing();

        /// <summary>
        /// Whether the window's saved position is scaled by the screen DPI.
        /// </summary>
        protected virtual bool adjustDPIForWindowsProperties()
        {
            return false;
        }

        /// <summary>
        /// Called by the window when it is closed, to release what the view model holds.
        /// </summary>
        protected virtual void CleanUp()
        {
        }

        internal void DoCleanUp()
        {
            CleanUp();
        }

    }
}
