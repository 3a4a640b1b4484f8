/*
 * Shows the promotions window only at the very high intrusive-ads level, loading it minimized and
 * out of the taskbar until its browser content reports ready. CanShow runs the base promo setup
 * with a fixed target and window name. One second later it shows the window minimized and
 * subscribes to the content-ready change. That change restores and activates the window while the
 * blocking layer is active. A three-second timer then closes the window if it is still minimized
 * and the content is not ready. Dismissal closes a visible window before the base cleanup runs.
 */
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.API;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.Core.Utils;
using IxneVia.Client.Core.Windows;
using System;
using System.Windows;
using System.Windows.Threading;

namespace IxneVia.Client.Core.ViewModels
{
	public class WindowPromotionViewModel : BaseWindowViewModel
	{
        ePromoLayerViewTargetType m_ViewTarget = ePromoLayerViewTargetType.WindowPromotions;
        string m_WindowName = "WindowPromotions";

		public WindowPromotionViewModel()
			: base("WindowPromotions")
		{
            CloseWindowSequence = eCloseWindowSequence.Close;
		}

        /// <summary>
        /// Left empty so that the base setup runs only through CanShow.
        /// </summary>
        public override void PromoViewAreaReady(ePromoLayerViewTargetType i_ViewTarget, string i_WindowName)
        {
        }

        public void CanShow()
        {
            if (PromoLayerManager.IntrusiveAdsLevel == eIntrusiveAdLevel.VeryHigh)
            {
                base.PromoViewAreaReady(m_ViewTarget, m_WindowName);

                // A null message model means the base setup produced nothing to show, so the
                // counter is kept and no window opens.
                if (PromoLayerMessageVM != null)
                {
                    // Resets the games-played count since the last window promotion.
                    SettingsBL.StaticGeneral.PromoLayer_GamesPlayedSeensLastWindowPromo.Value = 0;
                    SettingsBL.StaticGeneral.SaveAsync();

                    DispatcherTimer waitToShowTimer = new DispatcherTimer();
                    waitToShowTimer.Interval = TimeSpan.FromSeconds(1);
                    waitToShowTimer.Tick += (waitSender, waitArgs) =>
                    {
                        // Stopping at the first tick makes the one-second delay fire once.
                        waitToShowTimer.Stop();
                        
                        WindowPromotions ourWindow = WindowsManager.Instance.GetWindowInstance<WindowPromotions>();
                        ourWindow.WindowState = WindowState.Minimized;
                        ourWindow.ShowInTaskbar = false;

                        // The window is brought forward only when readiness turns true while the
                        // blocking layer is active.
                        this.PromoLayerMessageVM.IsBrowserContentReadyChanged += (newValue) =>
                        {
                            if (newValue == true && IsBlockingLayerActive)
                            {
                                ourWindow.ShowInTaskbar = true;
                                WindowsManager.ShowAndActivateWindow(ourWindow, true);
                            }
                        };

                        ourWindow.Show();
                        // If the content has not become ready within three seconds while the
                        // window is still minimized, the window is closed instead of staying
                        // invisible.
                        DispatcherTimer timeoutToShowTimer = new DispatcherTimer();
                        timeoutToShowTimer.Interval = TimeSpan.FromSeconds(3);
                        timeoutToShowTimer.Tick += (timeoutSender, timeoutArgs) =>
                        {
                            if (ourWindow != null && ourWindow.WindowState == WindowState.Minimized &&
                                this.PromoLayerMessageVM != null && this.PromoLayerMessageVM.IsBrowserContentReady == false)
                            {
                                ourWindow.Close();
                            }
                            // Stopped after its first tick, so the timeout check runs once.
                            timeoutToShowTimer.Stop();
                        };

                        timeoutToShowTimer.Start();
                    };

                    waitToShowTimer.Start();
                }
            }
        }

        public override void DismissPromoViewArea()
        {
            WindowPromotions ourWindow = WindowsManager.Instance.GetWindowInstance<WindowPromotions>();
            if(ourWindow != null && ourWindow.Visibility == Visibility.Visible)
            {
                ourWindow.Close();
            }
            base.DismissPromoViewArea();
        }

        public override void NotifyPromoTargetViewAreaClosedWithoutInteraction()
        {
            // Closing without interaction is handled like a click on the close button.
            PromoLayerMessageVM.CommandCloseButtonClicked.Execute(null);
        }
    }
}
