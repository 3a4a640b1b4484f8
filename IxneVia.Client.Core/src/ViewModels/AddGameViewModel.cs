/*
 * View model for a window that adds a game by hand. The user picks a game, then its folder, and
 * the games manager tries to detect the game in that folder. Dependency properties hold the chosen
 * game, its path, the icon and a view state that moves between GameSelection, FolderSelection,
 * DetectionSuccessful and DetectionError. Setting SelectedGamePath drives detection through its
 * change callback. The folder command sets that path and also saves it as the games folder. Other
 * commands close the window, launch the game or open the marketplace on the user's games.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.Core.Commands;
using IxneVia.Client.Core.Data;
using IxneVia.Client.Core.Locales;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.Utils;
using IxneVia.Client.Core.Windows;
using IxneVia.Client.Core.ViewModels.WindowMarketplaceViewModels.Enums;

namespace IxneVia.Client.Core.ViewModels
{
    public class AddGameViewModel : DependencyObject
    {
        public static readonly Type s_ThisType = typeof (AddGameViewModel);

        /// <summary>
        /// The default is FolderSelection, and the constructor sets the same value outside the
        /// designer; ResetToInitialState instead starts at GameSelection.
        /// </summary>
        public static readonly DependencyProperty ManualGameDetectionViewStateProperty =
            DependencyProperty.Register("ManualGameDetectionViewState", typeof (eManualGameDetectionViewState), s_ThisType,
                new PropertyMetadata(eManualGameDetectionViewState.FolderSelection));

        public static readonly DependencyProperty SelectedGameProperty = DependencyProperty.Register("SelectedGame", typeof(GameInfo), s_ThisType,
                new PropertyMetadata(SelectedGame_PropertyChanged));

        /// <summary>
        /// Setting a new non-null path runs detection. Setting null, as both resets and a failed
        /// detection do, runs nothing.
        /// </summary>
        public static readonly DependencyProperty SelectedGamePathProperty =
            DependencyProperty.Register("SelectedGamePath", typeof (string), s_ThisType,
                                 new PropertyMetadata(SelectedGamePath_PropertyChanged));

        public static readonly DependencyProperty SelectedGameIconProperty =
            DependencyProperty.Register("SelectedGameIcon", typeof (ImageSource), s_ThisType);



        /// <summary>
        /// Holds the result of the last detection attempt. It is null before any attempt, after a
        /// failure and after either reset.
        /// </summary>
        private GameInfo m_DetectedGame;
        private ICommand m_ChooseFolderCommand;
        private ICommand m_CloseCommand;
        private ICommand m_LaunchGameCommand;
        private ICommand m_ViewMyGamesCommand;


        public eManualGameDetectionViewState ManualGameDetectionViewState
        {
            get { return (eManualGameDetectionViewState)GetValue(ManualGameDetectionViewStateProperty); }
            set { SetValue(ManualGameDetectionViewStateProperty, value); }
        }

        public GameInfo SelectedGame
        {
            get { return (GameInfo)GetValue(SelectedGameProperty); }
            set { SetValue(SelectedGameProperty, value); }
        }

        /// <summary>
        /// A chosen game moves on to the choice of its folder (the detection needs the game); no
        /// game goes back to the choice of one.
        /// </summary>
        private static void SelectedGame_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AddGameViewModel)d).ManualGameDetectionViewState = e.NewValue != null
                ? eManualGameDetectionViewState.FolderSelection
                : eManualGameDetectionViewState.GameSelection;
        }

        public string SelectedGamePath
        {
            get { return (string)GetValue(SelectedGamePathProperty); }
            set { SetValue(SelectedGamePathProperty, value); }
        }

        /// <summary>
        /// Change callbacks fire only when the value differs, so choosing the same folder again
        /// after a successful detection does not run detection again.
        /// </summary>
        private static void SelectedGamePath_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                var l_ThisVM = (d as AddGameViewModel);
                l_ThisVM.handleSelectedGamePathChanged();
            }
        }


        public ImageSource SelectedGameIcon
        {
            get { return (ImageSource)GetValue(SelectedGameIconProperty); }
            set { SetValue(SelectedGameIconProperty, value); }
        }

        public AddGameViewModel()
        {
            if (!UIHelper.IsInDesignTime)
            {
                ManualGameDetectionViewState = eManualGameDetectionViewState.FolderSelection;
            }
        }

        /// <summary>
        /// Setting SelectedGame first lets its callback move the state, and clearing the path runs
        /// no detection. The last line forces FolderSelection even when i_GameInfo is null, where
        /// the callback alone would have picked GameSelection.
        /// </summary>
        public void SetInitialState(GameInfo i_GameInfo)
        {
            SelectedGame = i_GameInfo;
            SelectedGamePath = null;
            m_DetectedGame = null;
            ManualGameDetectionViewState = eManualGameDetectionViewState.FolderSelection;
        }

        /// <summary>
        /// Starts the manual detection over from the choice of the game, as when the marketplace
        /// opens its manual detection view.
        /// </summary>
        public void ResetToInitialState()
        {
            SelectedGame = null;
            SelectedGamePath = null;
            m_DetectedGame = null;
            // This is set explicitly because the SelectedGame callback fires only on a real
            // change. If the game was already null, the state would otherwise stay where it was.
            ManualGameDetectionViewState = eManualGameDetectionViewState.GameSelection;
        }

        private void handleSelectedGamePathChanged()
        {
            // Both a non-empty path and a game are required. An empty-string path gets past the
            // callback's null check but stops here.
            if (!string.IsNullOrEmpty(SelectedGamePath) && SelectedGame != null)
            {
                // Detection gets the chosen folder and the game's class id, and a null result is
                // taken as failure.
                m_DetectedGame = IxneVia.Client.BL.LoginSession.Instance.GamesManager.TryToManuallyAddGame(SelectedGamePath, SelectedGame.GetGameClassId());

                if (m_DetectedGame != null)
                {
                    SelectedGameIcon = GameShortcutsManager.GetGameDesktopIconOrDefaultIconIfNull(m_DetectedGame);
                    ManualGameDetectionViewState = eManualGameDetectionViewState.DetectionSuccessful;
                }
                else
                {
                    ManualGameDetectionViewState = eManualGameDetectionViewState.DetectionError;
                    // Clearing the path lets the user pick the same folder again and still start a
                    // fresh detection. This set re-enters the path callback, which ignores null.
                    SelectedGamePath = null;
                }

            }
        }

        private void close()
        {
            WindowsManager.Instance.CloseWindow<WindowAddGame>(false);
        }


        #region events handling

        #region Choose folder
        /// <summary>
        /// The command is created on first read and reused afterwards; each of the commands below
        /// follows the same pattern.
        /// </summary>
        public ICommand ChooseFolderCommand
        {
            get
            {
                if (m_ChooseFolderCommand == null)
                {
                    m_ChooseFolderCommand = new RelayCommand(ChooseFolderExecuted, ChooseFolderCanExecute);
                }

                return m_ChooseFolderCommand;
            }
        }
        private void ChooseFolderExecuted(object i_Param)
        {
            // The picker opens first, then receives its title, minimum width and OK callback, and
            // Initialize runs last with the stored games folder.
            var l_CurrentLocationPickerWindow = WindowsManager.Instance.OpenWindow<WindowFolderPicker>();
            l_CurrentLocationPickerWindow.Title = ResourcesSettings.Settings_Games_ManualGameDetection_WindowFolderPickerTitle;
            l_CurrentLocationPickerWindow.MinWidth = 410;
            // when user presses "ok" at the launcher explorer window
            ((WindowFolderPickerViewModel) l_CurrentLocationPickerWindow.DataContext).ButtonOKCallback = v =>
                                                                                                             {
                                                                                                                 // Setting the path starts detection at once, before
                                                                                                                 // the folder is stored as the games folder.
                                                                                                                 // SaveAsync is not awaited, so the callback returns
                                                                                                                 // without waiting for the save.
                                                                                                                 SelectedGamePath = v;
                                                                                                                 SettingsBL.StaticGeneral.Folders_GamesFolder.Value = v;
                                                                                                                 SettingsBL.StaticGeneral.SaveAsync();
                                                                                                             };

            l_CurrentLocationPickerWindow.Initialize(SettingsBL.StaticGeneral.Folders_GamesFolder,
                                                    false);
        }
        /// <summary>
        /// This always returns true, so the command is never disabled; the other three commands do
        /// the same.
        /// </summary>
        private bool ChooseFolderCanExecute(object i_Param)
        {
            return true;
        }
        #endregion

        #region Close
        public ICommand CloseCommand
        {
            get
            {
                if (m_CloseCommand == null)
                {
                    m_CloseCommand = new RelayCommand(CloseExecuted, CloseCanExecute);
                }

                return m_CloseCommand;
            }
        }
        private void CloseExecuted(object i_Param)
        {
            close();
        }
        private bool CloseCanExecute(object i_Param)
        {
            return true;
        }
        #endregion

        #region Launch game
        public ICommand LaunchGameCommand
        {
            get
            {
                if (m_LaunchGameCommand == null)
                {
                    m_LaunchGameCommand = new RelayCommand(LaunchGameExecuted, LaunchGameCanExecute);
                }

                return m_LaunchGameCommand;
            }
        }
        private void LaunchGameExecuted(object i_Param)
        {
            // The page shows the button only in DetectionSuccessful, where SelectedGame is set.
            IxneVia.Client.BL.LoginSession.Instance.GamesManager.LaunchGame(SelectedGame.GetGameClassId());
            close();
        }
        private bool LaunchGameCanExecute(object i_Param)
        {
            return true;
        }
        #endregion

        #region View my games
        public ICommand ViewMyGamesCommand
        {
            get
            {
                if (m_ViewMyGamesCommand == null)
                {
                    m_ViewMyGamesCommand = new RelayCommand(ViewMyGamesExecuted, ViewMyGamesCanExecute);
                }

                return m_ViewMyGamesCommand;
            }
        }
        private void ViewMyGamesExecuted(object i_Param)
        {
            // Any failure, including the missing marketplace view model thrown below, is shown in
            // an error window. In that case the add-game window stays open, since close() is
            // reached only on success.
            try
            {
                var l_MarketPlaceVM = ApplicationDataManager.Instance.ApplicationModel.ViewModelsManager.MarketplaceVM;
                if (l_MarketPlaceVM == null)
                {
                    throw new Exception("WindowMarketPlaceViewModel is null");
                }

                // The marketplace view model is put on the games view and the my-games category
                // before its window is opened, and this window closes only after that.
                l_MarketPlaceVM.GamesAppsViewState = eGamesAppsViewState.GamesView;
                l_MarketPlaceVM.SwitchToGameCategoryByID(
                    MarketPlaceBaseCategoryPageViewModel.s_CatgoryID_Games_MyGames);

                WindowsManager.Instance.OpenWindow<WindowMarketplace>();
                close();

            }
            catch (Exception e)
            {
                WindowErrorMsg.ShowUnexpectedError(null, e, "Action open market place");
            }
        }
        private bool ViewMyGamesCanExecute(object i_Param)
        {
            return true;
        }
        #endregion


        #endregion



    }
}
