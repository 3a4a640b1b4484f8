/*
 * View model for generic web app windows identified by an eWindowID. For the three RoM promotion
 * IDs, the constructor runs a bubblicon rule kept in SettingsBL.StaticGeneral. Once the promotion
 * is marked viewed, each construction raises a counter, and the badge appears again when that
 * counter reaches 5 or 20.
 */
using System.Windows;
using System.Windows.Input;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL;
using IxneVia.Client.Core.Managers;
using IxneVia.BL.Interfaces;
using IxneVia.Client.Core.Locales;
using IxneVia.Client.Core.Commands;
using IxneVia.Client.BL.MMORPGAdapters;
using IxneVia.Client.Core.Data;

namespace IxneVia.Client.Core.ViewModels
{
    public class WindowWebAppGenericExViewModel : WindowWebAppBaseViewModel
    {
        #region dependency property to bind WindowId

        static readonly System.Type s_ThisType = typeof(WindowWebAppGenericExViewModel);

        public eWindowID WindowID
        {
            get;
            set;
        }
        #endregion

        #region Handling Bublicons logic

        private BubbliconsManager BubbliconsManager
        {
            get { return ApplicationDataManager.Instance.ApplicationModel.BubbliconsManager; }
        }

        /// <summary>
        /// Check can show the bublicon or not.
        /// </summary>
        private void executeRoMBubbliconsLogic()
        {
            // While viewed, the counter grows by one per call, capped at 10000. Example: viewed
            // with a count of 4 gives 5, which clears the viewed flag, so the bubblicon value
            // becomes 1. A count of 6 gives 7, the flag stays set and the value is 0. Once the
            // flag is cleared, the counter stops growing until the promotion is marked viewed
            // again.
            int rate;

            if ((bool)SettingsBL.StaticGeneral.ViewedROMBuyCashPromotion)
            {
                rate = System.Math.Min((int)SettingsBL.StaticGeneral.NoBubliconCountROMBuyCashPromotion + 1, 10000);
                SettingsBL.StaticGeneral.NoBubliconCountROMBuyCashPromotion.Value = rate;
                // And we should reset view bit if the bublicon reached to limit.
                if (rate == 5 ||
                    rate == 20)
                {
                    // Need to be reset.
                    SettingsBL.StaticGeneral.ViewedROMBuyCashPromotion.Value = false;
                }

                SettingsBL.StaticGeneral.SaveAsync();
            }

            int value = 0;
            // Converts settings to needed value.
            if (!SettingsBL.StaticGeneral.ViewedROMBuyCashPromotion.Value)
            {
                value = 1; // Bublicons manager will view NEW bublicon.
            }

            BubbliconsManager.RegisterService(eBubbliconServiceID.ROMBuyCashPromotion.ToString(), eBubbliconGroups.Fixed);
            BubbliconsManager.SetValue(eBubbliconServiceID.ROMBuyCashPromotion.ToString(), value);
        }

        /// <summary>
        /// Sets the viewed flag and saves, so later runs count up again and show no badge until the
        /// next threshold.
        /// </summary>
        private void resetBublicon()
        {
            SettingsBL.StaticGeneral.ViewedROMBuyCashPromotion.Value = true;
            SettingsBL.StaticGeneral.SaveAsync();
        }
        #endregion
        /// <summary>
        /// Generic Ex view model constructor.
        /// </summary>
        /// <param name="i_WindowID">The desired window ID.</param>
        public WindowWebAppGenericExViewModel(eWindowID i_WindowID) 
        {
            this.WindowID = i_WindowID;

            // Only these promotion windows touch the bubblicon; for every other ID the constructor
            // just sets the close sequence.
            if (this.WindowID == eWindowID.WindowRoMBuyCashPromotion || 
                this.WindowID == eWindowID.WindowROMShopPromotion    ||
                this.WindowID == eWindowID.WindowRoMBuyCashPromotionUK)
            {
                executeRoMBubbliconsLogic();
            }

            this.CloseWindowSequence = eCloseWindowSequence.Close;
        }

        #region Dependency Properties

        public static readonly DependencyProperty ButtonMMORPGFreeGamesClickedCommandProperty =
            DependencyProperty.Register("ButtonMMORPGFreeGamesClickedCommand", typeof(ICommand), s_ThisType);
        #endregion
    }
}
