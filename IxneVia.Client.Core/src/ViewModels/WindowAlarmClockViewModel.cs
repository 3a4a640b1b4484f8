using System;
using System.Media;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// The alarm clock: an alarm time set from the keyboard (Up/Down move it a minute, with Shift
    /// an hour; Enter turns the alarm on or off; Escape silences it). When the alarm is on and its
    /// time comes, it rings once a second until silenced.
    /// </summary>
    public class WindowAlarmClockViewModel : BaseWindowViewModel
    {
        private static readonly Type s_ThisType = typeof(WindowAlarmClockViewModel);

        public static readonly DependencyProperty AlarmTimeProperty = DependencyProperty.Register("AlarmTime", typeof(TimeSpan), s_ThisType, new PropertyMetadata(new TimeSpan(8, 0, 0)));
        public static readonly DependencyProperty IsAlarmOnProperty = DependencyProperty.Register("IsAlarmOn", typeof(bool), s_ThisType, new PropertyMetadata(false));
        public static readonly DependencyProperty IsRingingProperty = DependencyProperty.Register("IsRinging", typeof(bool), s_ThisType, new PropertyMetadata(false));

        private readonly DispatcherTimer m_Timer;
        private DateTime m_LastCheck = DateTime.Now;

        public WindowAlarmClockViewModel()
            : base("WindowAlarmClock")
        {
            m_Timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            m_Timer.Tick += timer_Tick;
            m_Timer.Start();
        }

        /// <summary>
        /// The time of day the alarm rings at.
        /// </summary>
        public TimeSpan AlarmTime
        {
            get { return (TimeSpan)GetValue(AlarmTimeProperty); }
            set { SetValue(AlarmTimeProperty, value); }
        }

        public bool IsAlarmOn
        {
            get { return (bool)GetValue(IsAlarmOnProperty); }
            set { SetValue(IsAlarmOnProperty, value); }
        }

        public bool IsRinging
        {
            get { return (bool)GetValue(IsRingingProperty); }
            private set { SetValue(IsRingingProperty, value); }
        }

        public void KeyDown(KeyEventArgs e)
        {
            TimeSpan step = (Keyboard.Modifiers & ModifierKeys.Shift) != 0 ? TimeSpan.FromHours(1) : TimeSpan.FromMinutes(1);
            switch (e.Key)
            {
                case Key.Up:
                    AlarmTime = wrapToDay(AlarmTime + step);
                    break;
                case Key.Down:
                    AlarmTime = wrapToDay(AlarmTime - step);
                    break;
                case Key.Enter:
                    IsAlarmOn = !IsAlarmOn;
                    IsRinging = false;
                    break;
                case Key.Escape:
                    IsRinging = false;
                    break;
                default:
                    return;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Keeps a time within one day: 23:59 plus a minute is 00:00.
        /// </summary>
        private static TimeSpan wrapToDay(TimeSpan i_Time)
        {
            long ticks = i_Time.Ticks % TimeSpan.TicksPerDay;
            return new TimeSpan(ticks < 0 ? ticks + TimeSpan.TicksPerDay : ticks);
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            DateTime now = DateTime.Now;
            DateTime alarmToday = now.Date + AlarmTime;
            // The alarm starts ringing when its time falls between the last check and now.
            if (IsAlarmOn && !IsRinging && alarmToday > m_LastCheck && alarmToday <= now)
            {
                IsRinging = true;
            }

            m_LastCheck = now;
            if (IsRinging)
            {
                SystemSounds.Exclamation.Play();
            }
        }

        protected override void CleanUp()
        {
            m_Timer.Stop();
            base.CleanUp();
        }
    }
}
