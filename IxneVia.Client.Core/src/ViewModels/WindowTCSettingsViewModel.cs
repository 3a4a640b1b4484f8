/*
 * Backs a settings window for one touch-control app bound to a game class, exposing its images,
 * skins, toggles and redeem status as dependency properties. The empty constructor sets nothing,
 * so Initialize must be called, and its order matters. The app ids are set before the redeem
 * check, and game info is looked up before skins are built, because building skins needs
 * m_GameInfo and saved settings. Changes to the two toggles and the selected skin are written
 * straight to the session's TCManager through property callbacks, including when Initialize sets
 * them. Session events for redemption, chat-service state, in-game display and skin-change
 * requests update the properties afterwards.
 */
using IxneVia.Client.API;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.BL.IxneviaAdapter;
using IxneVia.Client.BL.PurplizerAdapters;
using IxneVia.Client.BL.Utils;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.Core.Extensions;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.Core.Utils;
using IxneVia.Client.CommonUtils.SharedFramework;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using IxneVia.Client.Core.Commands;

namespace IxneVia.Client.Core.ViewModels
{
    public class WindowTCSettingsViewModel : WindowODKGenericViewModel
    {
        private static Type s_ThisType = typeof(WindowTCSettingsViewModel);

        /// <summary>
        /// Set once in Initialize. It is used to look up game info, to filter skin-change requests
        /// and to launch the game.
        /// </summary>
        private int m_GameClassID;
        /// <summary>
        /// Null when no game info matches m_GameClassID. In that case the name, toggles and skins
        /// are not loaded, and the TCManager setters receive null.
        /// </summary>
        private GameInfo m_GameInfo;

        /// <summary>
        /// Both are assigned at the end of Initialize and are read only when a failed launch shows
        /// its error window.
        /// </summary>
        private TouchControlSettings m_TCAppSettings;
        private ExtensionData m_TCAppExtensionData;

        /// <summary>
        /// The key for the redeem lookups and for filtering AppRedeemed events.
        /// </summary>
        private string m_AppId;
        /// <summary>
        /// The UID of the extension, passed to the store to open this app's page.
        /// </summary>
        private string m_PackageId;

        #region bool IsAppRedeemed

        /// <summary>
        /// Defaults to false, and WPF raises the callback only on a real change. The profile lookup
        /// therefore runs once per switch from false to true, not again when true is set a second
        /// time.
        /// </summary>
        public static readonly DependencyProperty IsAppRedeemedProperty = DependencyProperty.Register("IsAppRedeemed", typeof(bool), s_ThisType,
                new PropertyMetadata(false, IsAppRedeemedChangedCallback));

        public bool IsAppRedeemed
        {
            get { return (bool)GetValue(IsAppRedeemedProperty); }
            set { SetValue(IsAppRedeemedProperty, value); }
        }

        private static void IsAppRedeemedChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                WindowTCSettingsViewModel instance = (WindowTCSettingsViewModel)d;
                instance.onAppRedeemed();
            }
        }

        #endregion

        #region string RedeemUserName

        /// <summary>
        /// Filled asynchronously once the profile of the redeeming user arrives.
        /// </summary>
        public static readonly DependencyProperty RedeemUserNameProperty = DependencyProperty.Register("RedeemUserName", typeof(string), s_ThisType);

        public string RedeemUserName
        {
            get { return (string)GetValue(RedeemUserNameProperty); }
            set { SetValue(RedeemUserNameProperty, value); }
        }

        #endregion

        #region bool WasTCEverDisplayedIngame

        /// <summary>
        /// Loaded from a stored setting in initAppInfo. Afterwards only the TCManager event changes
        /// it, and only to true.
        /// </summary>
        public static readonly DependencyProperty WasTCEverDisplayedIngameProperty = DependencyProperty.Register("WasTCEverDisplayedIngame", typeof(bool), s_ThisType);

        public bool WasTCEverDisplayedIngame
        {
            get { return (bool)GetValue(WasTCEverDisplayedIngameProperty); }
            set { SetValue(WasTCEverDisplayedIngameProperty, value); }
        }

        #endregion

        #region ImageSource TopPanelBackgroundImagePath

        public static readonly DependencyProperty TopPanelBackgroundImagePathProperty = DependencyProperty.Register("TopPanelBackgroundImagePath", typeof(ImageSource), s_ThisType);

        public ImageSource TopPanelBackgroundImagePath
        {
            get { return (ImageSource)GetValue(TopPanelBackgroundImagePathProperty); }
            set { SetValue(TopPanelBackgroundImagePathProperty, value); }
        }

        #endregion

        #region ImageSource TopPanelIconPath

        public static readonly DependencyProperty TopPanelIconPathProperty = DependencyProperty.Register("TopPanelIconPath", typeof(ImageSource), s_ThisType);

        public ImageSource TopPanelIconPath
        {
            get { return (ImageSource)GetValue(TopPanelIconPathProperty); }
            set { SetValue(TopPanelIconPathProperty, value); }
        }

        #endregion

        #region string AppName

        public static readonly DependencyProperty AppNameProperty = DependencyProperty.Register("AppName", typeof(string), s_ThisType);

        public string AppName
        {
            get { return (string)GetValue(AppNameProperty); }
            set { SetValue(AppNameProperty, value); }
        }

        #endregion

        #region bool IsAutoLaunchChecked

        /// <summary>
        /// Its callback writes every change to TCManager. Loading saved settings in initGameInfo
        /// therefore also writes them back whenever they differ from the current value.
        /// </summary>
        public static readonly DependencyProperty IsAutoLaunchCheckedProperty = DependencyProperty.Register("IsAutoLaunchChecked", typeof(bool), s_ThisType,
        new PropertyMetadata(IsAutoLaunchChecked_PropertyChanged));

        public bool IsAutoLaunchChecked
        {
            get { return (bool)GetValue(IsAutoLaunchCheckedProperty); }
            set { SetValue(IsAutoLaunchCheckedProperty, value); }
        }

        #endregion

        #region bool IsPlaySoundChecked

        public static readonly DependencyProperty IsPlaySoundCheckedProperty = DependencyProperty.Register("IsPlaySoundChecked", typeof(bool), s_ThisType,
        new PropertyMetadata(IsPlaySoundChecked_PropertyChanged));

        public bool IsPlaySoundChecked
        {
            get { return (bool)GetValue(IsPlaySoundCheckedProperty); }
            set { SetValue(IsPlaySoundCheckedProperty, value); }
        }

        #endregion

        #region ICommand CommandOpenAppInStore

        public static readonly DependencyProperty CommandOpenAppInStoreProperty = DependencyProperty.Register("CommandOpenAppInStore", typeof(ICommand), s_ThisType);

        public ICommand CommandOpenAppInStore
        {
            get { return (ICommand)GetValue(CommandOpenAppInStoreProperty); }
            set { SetValue(CommandOpenAppInStoreProperty, value); }
        }

        #endregion

        #region ICommand CommandLaunchButtonClicked

        public static readonly DependencyProperty CommandLaunchButtonClickedProperty = DependencyProperty.Register("CommandLaunchButtonClicked", typeof(ICommand), s_ThisType);

        public ICommand CommandLaunchButtonClicked
        {
            get { return (ICommand)GetValue(CommandLaunchButtonClickedProperty); }
            set { SetValue(CommandLaunchButtonClickedProperty, value); }
        }

        #endregion

        #region ImageSource GameScreenshotPath

        public static readonly DependencyProperty GameScreenshotPathProperty = DependencyProperty.Register("GameScreenshotPath", typeof(ImageSource), s_ThisType);

        public ImageSource GameScreenshotPath
        {
            get { return (ImageSource)GetValue(GameScreenshotPathProperty); }
            set { SetValue(GameScreenshotPathProperty, value); }
        }

        #endregion

        #region TouchControlSkinVM SelectedSkin

        /// <summary>
        /// Setting a non-null skin applies it through TCManager.ChangeSkin.
        /// </summary>
        public static readonly DependencyProperty SelectedSkinProperty = DependencyProperty.Register("SelectedSkin", typeof(TouchControlSkinVM), s_ThisType,
            new PropertyMetadata(SelectedSkin_PropertyChanged));

        public TouchControlSkinVM SelectedSkin
        {
            get { return (TouchControlSkinVM)GetValue(SelectedSkinProperty); }
            set { SetValue(SelectedSkinProperty, value); }
        }

        #endregion

        #region ObservableCollection<TouchControlSkinVM> AvailableSkins

        /// <summary>
        /// Stays null until initTCResourcesForExtension finds saved settings for the game. While it
        /// is null, skin-change requests do nothing.
        /// </summary>
        public static readonly DependencyProperty AvailableSkinsProperty = DependencyProperty.Register("AvailableSkins", typeof(ObservableCollection<TouchControlSkinVM>), s_ThisType);

        public ObservableCollection<TouchControlSkinVM> AvailableSkins
        {
            get { return (ObservableCollection<TouchControlSkinVM>)GetValue(AvailableSkinsProperty); }
            set { SetValue(AvailableSkinsProperty, value); }
        }

        #endregion

        public WindowTCSettingsViewModel()
        {
        }

        public void Initialize(Extension i_Extension, TouchControlSettings i_Settings)
        {
            // Both ids must be set before initAppInfo, which checks redemption with m_AppId.
            m_PackageId = i_Extension.ExtensionData.UID;
            m_AppId = i_Settings.ID;

            m_GameClassID = i_Settings.GameClassID;
            // The key is built from the game class id; for example, class 42 gives
            // "TCSettingsApp_42".
            InitializeViewModelProperties("TCSettingsApp_" + m_GameClassID);

            initAppInfo();
            // Must come before initTCResourcesForExtension, which reads m_GameInfo to find saved
            // skin settings.
            initGameInfo();

            // The cast throws InvalidCastException if the extension's data has another type.
            initTCResourcesForExtension((ExtensionData)i_Extension.ExtensionData, i_Settings);
            
            initTCCommands();

            m_TCAppSettings = i_Settings;
            m_TCAppExtensionData = (ExtensionData)i_Extension.ExtensionData;
        }

        private void initTCCommands()
        {
            CommandLaunchButtonClicked = new RelayCommand(commandLaunchButtonClickedExecuted);
            CommandOpenAppInStore = new RelayCommand(commandOpenAppInStoreExecuted);
        }

        /// <summary>
        /// Subscribes to three long-lived singletons, once: a subscription of an earlier window's
        /// Initialize is removed first. None is removed when the window closes, so the session
        /// keeps this instance reachable after the window closes.
        /// </summary>
        private void initAppInfo()
        {
            updateIsAppRedeemed();
            LoginSession.Instance.AppsManager.AppRedeemed -= AppsManager_AppRedeemed;
            LoginSession.Instance.AppsManager.AppRedeemed += AppsManager_AppRedeemed;

            ((PurplizerServiceModelBase)LoginSession.Instance.IxneviaChatService.Model).StateChanged -= IxneviaChatServiceModel_StateChanged;
            ((PurplizerServiceModelBase)LoginSession.Instance.IxneviaChatService.Model).StateChanged += IxneviaChatServiceModel_StateChanged;

            WasTCEverDisplayedIngame = BL.Framework.Settings.SettingsBL.StaticGeneral.WasTCEverDisplayedIngame.Value;
            LoginSession.Instance.TCManager.TCEverDisplayedIngame -= TCManager_TCEverDisplayedIngame;
            LoginSession.Instance.TCManager.TCEverDisplayedIngame += TCManager_TCEverDisplayedIngame;
        }

        private void TCManager_TCEverDisplayedIngame(object sender, EventArgs e)
        {
            WasTCEverDisplayedIngame = true;
        }

        private void IxneviaChatServiceModel_StateChanged(object sender, EventArgs e)
        {
            // Redemption is queried again on each state change of the chat service model, whatever
            // the new state.
            updateIsAppRedeemed();
        }

        private void updateIsAppRedeemed()
        {
            IsAppRedeemed = LoginSession.Instance.AppsManager.IsAppRedeemed(m_AppId);
        }

        private void AppsManager_AppRedeemed(string i_AppId)
        {
            // Setting a dependency property from another thread throws. The handler therefore
            // posts itself again, with the same id, to the application dispatcher and returns; the
            // posted call passes this check.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(new Action<string>(AppsManager_AppRedeemed), i_AppId);
                return;
            }

            // Events for other apps are ignored, and this path never sets the flag back to false.
            if (m_AppId == i_AppId)
            {
                IsAppRedeemed = true;
            }
        }

        private void onAppRedeemed()
        {
            // The redeeming user's id is resolved to a profile asynchronously, and the callback
            // fills RedeemUserName.
            string redeemedUserID = LoginSession.Instance.AppsManager.RedeemedByUser(m_AppId);
            LoginSession.Instance.IxneviaService.GetProfilesAsync(new string[] { redeemedUserID },
                GetProfiles_DisplayingTouchSettingsRedeemedUser);
        }

        private void GetProfiles_DisplayingTouchSettingsRedeemedUser(GetProfilesResult i_result)
        {
            // The request carried a single id, so the first profile is taken as that user's.
            RedeemUserName = i_result.Profiles[0].NickName;
        }

        #region Game Info Methods

        private void initGameInfo()
        {
            // With several matches, the first game info wins. With none, m_GameInfo stays null and
            // the name and toggles are left unset.
            IList<GameInfo> gameInfos = LoginSession.Instance.GamesManager.GetGameInfosClassID(m_GameClassID);
            if (gameInfos != null && gameInfos.Count > 0)
            {
                m_GameInfo = gameInfos[0];
            }

            if (m_GameInfo == null)
            {
                return;
            }

            // For example, a label "Chess" gives "TouchFox for Chess".
            AppName = string.Format("TouchFox for {0}", m_GameInfo.Label);

            // Both toggles are set from the saved settings. Each assignment that changes a value
            // runs its callback and writes the value back through TCManager.
            TCSettings savedSettings = TCManager.GetTCSettingsByGameClassId(m_GameInfo.GetGameClassId());
            if (savedSettings != null)
            {
                IsAutoLaunchChecked = savedSettings.AutoEnabled;
                IsPlaySoundChecked = savedSettings.SoundEnabled;
            }
        }

        #endregion

        #region TC App Methods

        private void initTCResourcesForExtension(ExtensionData i_ExtensionData, TouchControlSettings i_TCSettings)
        {
            // Frozen image sources are read-only and can be used from any thread.
            TopPanelBackgroundImagePath = i_TCSettings.SettingsBackgroundImage.ConvertBitmapToImageSourceAndFreeze();
            TopPanelIconPath = i_TCSettings.SettingsLargeIcon.ConvertBitmapToImageSourceAndFreeze();
            GameScreenshotPath = i_TCSettings.SettingsScreenshotImage.ConvertBitmapToImageSourceAndFreeze();
            
            // Repeats the saved-settings lookup from initGameInfo. Without game info or saved
            // settings, no skin list is built.
            TCSettings savedSettings = m_GameInfo != null ? TCManager.GetTCSettingsByGameClassId(m_GameInfo.GetGameClassId()) : null;
            if (savedSettings != null)
            {
                Dictionary<string, TouchControlSkinSettings> skins = i_TCSettings.Skins;

                AvailableSkins = new ObservableCollection<TouchControlSkinVM>();

                // A default skin name that is not a key of Skins is discarded, and the first
                // enumerated key becomes the default instead. For example, with DefaultSkinName
                // "Blue" and keys "Red" and "Green", "Red" is marked IsDefault.
                string defaultSkin = i_TCSettings.DefaultSkinName;
                if (defaultSkin != null && !i_TCSettings.Skins.ContainsKey(defaultSkin))
                {
                    defaultSkin = null;
                }

                TouchControlSkinVM skinVM;
                foreach (KeyValuePair<string, TouchControlSkinSettings> keyValuePair in skins)
                {
                    if (defaultSkin == null)
                    {
                        defaultSkin = keyValuePair.Key;
                    }

                    // The config path is combined with the extension's folder on disk. If
                    // ConfigFilePath is already absolute, Path.Combine returns it unchanged.
                    skinVM = new TouchControlSkinVM()
                    {
                        SkinObj = new TCSkin()
                        {
                            Name = keyValuePair.Key,
                            PreviewImagePath = keyValuePair.Value.PreviewImagePath.ConvertBitmapToImageSourceAndFreeze(),
                            PreviewThumbnailPath = keyValuePair.Value.IconPath.ConvertBitmapToImageSourceAndFreeze(),
                            SkinPath = Path.Combine(i_ExtensionData.PathOnDisk, keyValuePair.Value.ConfigFilePath),
                            IsDefault = keyValuePair.Key == defaultSkin
                        }
                    };

                    AvailableSkins.Add(skinVM);
                    // The skin named in the saved settings becomes SelectedSkin, and that
                    // assignment applies it through ChangeSkin. If no name matches, SelectedSkin
                    // is not assigned here.
                    if (keyValuePair.Key == savedSettings.SelectedSkinName)
                    {
                        SelectedSkin = skinVM;
                    }
                }
            }

            // Subscribed even when no skins were built. The handler then does nothing because
            // AvailableSkins is null. The view model is kept per game class and initialised again
            // by each window, so a subscription of an earlier window is removed first.
            TCManagerObj.SkinChangeRequested -= TCManagerObj_SkinChangeRequested;
            TCManagerObj.SkinChangeRequested += TCManagerObj_SkinChangeRequested;
        }

        /// <summary>
        /// Moves to the next skin, but only for requests about this game class. With three skins
        /// and the third selected, index 2 becomes 3 and wraps to 0. A null selection ends at index
        /// 0, and so does a selection not in the list, because IndexOf gives -1.
        /// </summary>
        public void TCManagerObj_SkinChangeRequested(object sender, TCSkinChangeEventArgs e)
        {
            if (e.GameInfo != null && e.GameInfo.GetGameClassId() == m_GameClassID && AvailableSkins != null && !AvailableSkins.IsEmpty())
            {
                int selectedSkinIndex = 0;
                if (SelectedSkin != null)
                {
                    selectedSkinIndex = AvailableSkins.IndexOf(SelectedSkin);
                    selectedSkinIndex++;
                    selectedSkinIndex %= AvailableSkins.Count;
                }

                SelectedSkin = AvailableSkins[selectedSkinIndex];
            }
        }

        #endregion



        /// <summary>
        /// d is the instance the property was set on, since these properties are registered with
        /// this type as owner.
        /// </summary>
        private static void IsAutoLaunchChecked_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WindowTCSettingsViewModel instance = (WindowTCSettingsViewModel)d;
            instance.handleIsAutoLaunchCheckedChanged();
        }

        private static void IsPlaySoundChecked_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WindowTCSettingsViewModel instance = (WindowTCSettingsViewModel)d;
            instance.handleIsPlaySoundCheckedChanged();
        }

        private static void SelectedSkin_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WindowTCSettingsViewModel instance = (WindowTCSettingsViewModel)d;
            instance.handleSelectedSkinChanged();
        }

        private void handleIsAutoLaunchCheckedChanged()
        {
            TCManagerObj.SetAutoLaunchForGame(IsAutoLaunchChecked, m_GameInfo);
        }

        private void handleIsPlaySoundCheckedChanged()
        {
            TCManagerObj.SetSoundEnabled(IsPlaySoundChecked, m_GameInfo);
        }

        private void handleSelectedSkinChanged()
        {
            // A null selection is not sent to TCManager.
            if (SelectedSkin != null)
            {
                TCManagerObj.ChangeSkin(SelectedSkin.SkinObj, m_GameInfo);
            }
        }

        private void commandLaunchButtonClickedExecuted()
        {
            GamesManager.GameLaunchResult res = LoginSession.Instance.GamesManager.LaunchGame(m_GameClassID);
            // Any result other than None counts as a failure and shows the error window for this
            // app.
            if (res != GamesManager.GameLaunchResult.None)
            {
                WindowsManager.Instance.MessageAndErrorWindowsManagerObj.ShowTCErrorMessage_GameLaunchFailed(m_TCAppExtensionData, m_TCAppSettings);
            }
        }

        private void commandOpenAppInStoreExecuted()
        {
            LoginSession.Instance.IxneviaStoreAdapter.ShowStore("touchfox", false, m_PackageId, "app");
        }

        /// <summary>
        /// Read from the session singleton on each access rather than cached.
        /// </summary>
        private TCManager TCManagerObj
        {
            get
            {
                return LoginSession.Instance.TCManager;
            }
        }
    }
}
