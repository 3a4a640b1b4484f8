/*
 * Shows a trial countdown window whose visibility follows the TCManager trial-state event through
 * IsShown. Setting IsShown opens the window and starts a 100 ms dispatcher timer, and clearing it
 * closes the window and stops the timer. Each tick subtracts the time elapsed since the recorded
 * start from the manager's TrialTime, shows minutes and seconds and sets ShouldHighlight. When the
 * time goes negative, the timer stops and onTrialOver reports the end to the manager. Shortly
 * after, a message offers a store page or a return to game-only mode, and either choice clears
 * IsShown.
 */
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Utils;
using IxneVia.Client.Core.Windows;
using System;
using System.Windows;
using System.Windows.Threading;

namespace IxneVia.Client.Core.ViewModels
{
    public class WindowTCTrialTimerViewModel : BaseWindowViewModel
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);
        private static Type s_ThisType = typeof(WindowTCTrialTimerViewModel);

        public static readonly DependencyProperty TimeLeftStringProperty = DependencyProperty.Register("TimeLeftString", typeof(string), s_ThisType);
        public static readonly DependencyProperty ShouldHighlightProperty = DependencyProperty.Register("ShouldHighlight", typeof(bool), s_ThisType);
        /// <summary>
        /// Only IsShown has a change callback, which drives the window and the timer.
        /// </summary>
        public static readonly DependencyProperty IsShownProperty = DependencyProperty.Register("IsShown", typeof(bool), s_ThisType, new PropertyMetadata(IsShownChangedCallback));

        private TCManager TCManagerObj
        {
            get
            {
                return LoginSession.Instance.TCManager;
            }
        }

        public string TimeLeftString
        {
            get
            {
                return (string)GetValue(TimeLeftStringProperty);
            }
            set
            {
                SetValue(TimeLeftStringProperty, value);
            }
        }

        public bool ShouldHighlight
        {
            get
            {
                return (bool)GetValue(ShouldHighlightProperty);
            }
            set
            {
                SetValue(ShouldHighlightProperty, value);
            }
        }

        public bool IsShown
        {
            get
            {
                return (bool)GetValue(IsShownProperty);
            }
            set
            {
                SetValue(IsShownProperty, value);
            }
        }

        private static void IsShownChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WindowTCTrialTimerViewModel viewModel = (WindowTCTrialTimerViewModel)d;

            // Opening the window and starting the timer happen together, so the countdown restarts
            // from full TrialTime each time IsShown turns true.
            if((bool)e.NewValue)
            {
                WindowsManager.Instance.OpenWindow<WindowTCTrialTimer>();
                viewModel.startTimer();
            }
            else
            {
                WindowsManager.Instance.CloseWindow<WindowTCTrialTimer>(true);
                viewModel.stopTimer();
            }
        }

        static readonly TimeSpan REFRESH_INTERVAL = TimeSpan.FromMilliseconds(100);

        DispatcherTimer m_RefreshTimeLeftTimer;
        DateTime m_StartTime;

        public WindowTCTrialTimerViewModel()
            : base("WindowTCTrialTimer", false)
        {
            // The event hook is skipped in the designer.
            if (!UIHelper.IsInDesignTime)
            {
                hookToTCManagerEvents();
            }
            // Pins the window to the top centre with no offset.
            this.WindowProperties.SpecialAnchoring = new SpecialAnchoring { Position = eAnchorPosition.TopCenter, XDelta = 0, YDelta = 0};
            m_RefreshTimeLeftTimer = new DispatcherTimer();
            m_RefreshTimeLeftTimer.Interval = REFRESH_INTERVAL;
            m_RefreshTimeLeftTimer.Tick += m_RefreshTimeLeftTimer_Tick;
        }

        void m_RefreshTimeLeftTimer_Tick(object sender, EventArgs e)
        {
            // Example: a TrialTime of 5 minutes with 4:20 elapsed leaves 0:40, shown as "00:40";
            // the highlight turns on once this is at or below HighlightTrialAtTimeLeft.
            TimeSpan passedTimeFromStartOfTrial = DateTime.Now - m_StartTime;
            TimeSpan trialTimeLeft = LoginSession.Instance.TCManager.TrialTime - passedTimeFromStartOfTrial;

            this.ShouldHighlight = trialTimeLeft <= LoginSession.Instance.TCManager.HighlightTrialAtTimeLeft;
            // The highlight is set before this branch, so it stays on after time runs out.
            if (trialTimeLeft >= TimeSpan.Zero)
            {
                this.TimeLeftString = string.Format("{0:00}:{1:00}", trialTimeLeft.Minutes, trialTimeLeft.Seconds);
            }
            else
            {
                this.TimeLeftString = string.Format("00:00");
                stopTimer();

                onTrialOver();
            }
        }

        private void onTrialOver()
        {
            LoginSession.Instance.TCManager.TrialTimeOver();

            // The delays run on a worker thread so the sleeps do not block the dispatcher; the
            // message is posted after one second.
            new Action(() =>
            {
                System.Threading.Thread.Sleep(1000);
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    openTrialOverMessage();
                }));
                // This mode switch is called from the worker thread rather than through the
                // dispatcher.
                LoginSession.Instance.OverlayService.SetOverlayControlMode(eControlMode.DesktopView);
                System.Threading.Thread.Sleep(1000);
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // After a second delay, the switch to desktop view is repeated only if IsShown
                    // is still true, meaning neither message button has been used.
                    if (this.IsShown)//Trial time over message wasn't shown in time - show it now.
                        LoginSession.Instance.OverlayService.SetOverlayControlMode(eControlMode.DesktopView);
                }));

            }).BeginInvoke(null, null);
        }

        private void openTrialOverMessage()
        {
            GameInfo gameInfo = LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame();
            // Without a current game no message appears, and IsShown stays true.
            if (gameInfo == null)
            {
                s_Logger.LogInfo("No CurrentlyPlayedGame - So not showing Trial Over Message");
                return;
            }
            // The first callback opens the game's store page and the second returns the overlay to
            // game-only mode; both hide the timer.
            WindowsManager.Instance.MessageAndErrorWindowsManagerObj.ShowTCTrialOverMessage(gameInfo.GetGameClassId(), gameInfo.GameTitle, (i_MessageBoxResults) =>
            {
                openAppInStore(gameInfo);
                this.IsShown = false;
            }, (i_MessageBoxResults) =>
            {
                LoginSession.Instance.OverlayService.SetOverlayControlMode(eControlMode.GameOnly);
                this.IsShown = false;
            });
        }

        private void openAppInStore(GameInfo gameInfo)
        {
            // Assumes a non-null gameInfo; a null gameInfo here would throw.
            BL.ODKAdapters.ExtensionData extData = TCManager.GetExtensionDataByGameClassId(gameInfo.GetGameClassId());
            LoginSession.Instance.IxneviaStoreAdapter.ShowStore("touchfox", false, extData.UID, "app");
        }

        private void startTimer()
        {
            //Initialize the time the trial started
            m_StartTime = DateTime.Now;
            // The start time is taken when the timer starts, which is each time the window is
            // shown.
            m_RefreshTimeLeftTimer.Start();
        }

        private void stopTimer()
        {
            m_RefreshTimeLeftTimer.Stop();
        }

        private void hookToTCManagerEvents()
        {
            TCManagerObj.TCTrialStateChanged += TCManagerObj_TCTrialStateChanged;
        }

        void TCManagerObj_TCTrialStateChanged(object sender, TCTrialTimerStateEventArgs e)
        {
            // The event's ShowTrialTimer flag drives IsShown, whose callback opens or closes the
            // window.
            this.IsShown = e.ShowTrialTimer;
        }
    }
}
