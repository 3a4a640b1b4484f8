/*
 * View model for the MMORPG free games web window. The constructor registers a fixed-group
 * bubblicon for the free games service and sets its value from
 * MMORPGService.FreeGamesBubliconCount. The bound button command sets that bubblicon to zero and
 * reports to MMORPGService that the free games were viewed.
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
using System;

namespace IxneVia.Client.Core.ViewModels
{
    public class WindowMMORPGFreeGamesViewModel : WindowWebAppBaseViewModel
    {
        static readonly System.Type s_ThisType = typeof(WindowMMORPGFreeGamesViewModel);

        public WindowMMORPGFreeGamesViewModel()
            : base("WindowMMORPGFreeGames",/* betaRequired*/ true)
        {
            executeBubbliconsLogic();
            this.CloseWindowSequence = eCloseWindowSequence.Close;
        }

        #region Handling Bublicons logic

        /// <summary>
        /// Registers the service first, then sets its value under the same ID string; the button
        /// has no command until this runs during construction.
        /// </summary>
        private void executeBubbliconsLogic()
        {
            BubbliconsManager.RegisterService(
                eBubbliconServiceID.MMORPGFreeGamesBubblicon.ToString(),
                eBubbliconGroups.Fixed);
            int newGamesViewCounter = MMORPGService.FreeGamesBubliconCount();
            BubbliconsManager.SetValue(eBubbliconServiceID.MMORPGFreeGamesBubblicon.ToString(), newGamesViewCounter);

            this.ButtonMMORPGFreeGamesClickedCommand = new RelayCommand(param => this.buttonMMORPGFreeGamesCommandExecuted());
        }

        /// <summary>
        /// Resolved from the application model on each access, not cached.
        /// </summary>
        private BubbliconsManager BubbliconsManager
        {
            get { return ApplicationDataManager.Instance.ApplicationModel.BubbliconsManager; }
        }

        public ICommand ButtonMMORPGFreeGamesClickedCommand
        {
            get { return (ICommand)GetValue(ButtonMMORPGFreeGamesClickedCommandProperty); }
            set { SetValue(ButtonMMORPGFreeGamesClickedCommandProperty, value); }
        }

        public static readonly DependencyProperty ButtonMMORPGFreeGamesClickedCommandProperty =
           DependencyProperty.Register("ButtonMMORPGFreeGamesClickedCommand", typeof(ICommand), s_ThisType);

        #endregion
        /// <summary>
        /// Clears the badge by setting its value to 0, then reports the viewing to MMORPGService.
        /// </summary>
        private void buttonMMORPGFreeGamesCommandExecuted()
        {
            BubbliconsManager.SetValue(eBubbliconServiceID.MMORPGFreeGamesBubblicon.ToString(), 0);
            MMORPGService.ViewedMMORPGFreeGames();
        }
    }
}
