/*
 * Warns that windowed gaming with Aero off can lower FPS. It times out after 60 seconds, and its
 * button opens the Windows themes page and brings it to the front.
 */
using IxneVia.Client.BL;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.CommonUtils.Logging;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Threading;

namespace IxneVia.Client.Core.Notifications
{
    public class WindowedAerolessNotification : Notification
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();
        #region Ctor

        public WindowedAerolessNotification()
		{
            Timeout = TimeSpan.FromSeconds(60);
			IsSecondaryImageVisible = false;
			ShouldOverridePrimaryImageWithIxneviaDefault = true;
		}

		#endregion Ctor

        public override void FormatMessage()
        {
            Title = "Every FPS counts!";
            MessageText = "Gaming in windowed mode with Aero off, may lead to FPS drops. Switch to full screen or choose a Win7 Aero theme";
            LeftButtonText = "Open Win7 Themes";
        }

        public override void DoLeftButtonAction()
        {
            // Builds the path to control.exe in the system directory.
            string controlPanelPath = Path.Combine(Environment.SystemDirectory, "control.exe");
            try
            {
                // These arguments open the Personalization Themes page.
                Process.Start(controlPanelPath, @"desk.cpl,Themes,@Themes");
                // Disabled so the external window can be brought to the foreground; it is
                // re-enabled on the timer tick.
                LoginSession.Instance.OverlayService.SetLockSetForegroundWindowIsEnabled(false);
                // Waits half a second so the Control Panel window can appear before it is
                // activated.
                DispatcherTimer controlPanelActivationTimer = new DispatcherTimer();
                controlPanelActivationTimer.Interval = TimeSpan.FromSeconds(0.5);
                EventHandler controlPanelActivationTimerTickHandler = null;
                // Removes itself on the first tick, so activation and the re-enable run once.
                controlPanelActivationTimerTickHandler = delegate
                {
                    controlPanelActivationTimer.Tick -= controlPanelActivationTimerTickHandler;
                    // Finds the window by its class name.
                    ExternalProcessWindowActivator.ActivateWindow("CabinetWClass");
                    LoginSession.Instance.OverlayService.SetLockSetForegroundWindowIsEnabled(true);
                };
                controlPanelActivationTimer.Tick += controlPanelActivationTimerTickHandler;
                controlPanelActivationTimer.Start();
            }
            catch
            {
                s_Logger.LogWarning(@"Failed launching Control Panel -> Personalization -> Themes");
            }
        }
    }
}
