/*
 * Hosts the alarm clock view. It takes its view model from the DataContext, focuses the clock
 * control once the window has loaded, and passes key presses to the view model.
 */
using IxneVia.Client.CommonUtils.Utils.Taskbar;
using IxneVia.Client.Core.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxneVia.Client.Core.Windows
{
    /// <summary>
    /// Interaction logic for WindowAlarmClock.xaml
    /// </summary>
    public partial class WindowAlarmClock : WindowBase
    {
        WindowAlarmClockViewModel m_VM = null;

        public WindowAlarmClock() : base()
        {
            InitializeComponent();

            Loaded += WindowMusicPlayer_Loaded;

            // Read after InitializeComponent so that a DataContext set in the XAML is already
            // present. If it is null or of another type, `as` gives null and key presses are
            // ignored.
            m_VM = DataContext as WindowAlarmClockViewModel;
        }

        private void WindowMusicPlayer_Loaded(object sender, RoutedEventArgs e)
        {
            // Gives the control keyboard focus so its KeyDown events arrive without the user
            // clicking it first.
            AlarmClockControl.Focus();
        }

        private void AlarmClockControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Auto-repeat events from a held key are skipped, so holding a key reaches the view
            // model only once.
            if (m_VM != null && !e.IsRepeat)
                m_VM.KeyDown(e);
        }

        protected override TaskbarWindowOptions GetWindowTaskbarOptions()
        {
            return new TaskbarWindowOptions()
            {
                UID = "pgohpgeckmkcnmnkpjgdjdlhmefopdopnhcnllfe",
                Name = "Alarm Clock"
            };
        }
    }
}
