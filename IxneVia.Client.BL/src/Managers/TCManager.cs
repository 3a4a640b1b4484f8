/*
 * Manages per-game touch-control overlays by reacting to game, overlay, chat-service and
 * app-redemption events and driving the overlay service from persisted per-game settings. A game
 * gets touch control only when both a saved settings entry and an installed extension whose
 * TouchControlSettings target its game class id exist. On game start it caches that extension's
 * skins, starts usage tracking and loads the selected skin's configuration. Once the game's frame
 * rate is reported good in the foreground, the first-run guidance layer is shown or, if guidance
 * was already handled, the control is auto-shown. A trial state machine (NoTrial, TrialRunning,
 * TrialOver) can enable, disable or hide the control, and Initialize must run before any of the
 * event handlers are wired.
 */
using System;
using IxneVia.BL.Interfaces.Games;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;

using IxneVia.BL.Interfaces.Synchronization;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.BL.PurplizerAdapters;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.BL.ODKAdapters;

namespace IxneVia.Client.BL.Managers
{
  public class TCManager
  {
    public const string k_TCAppId = "OW_TC";
    public const string k_TCSettingsAppId = "TCSettingsApp";

    // each TCApp(GameId) has several TCSkins.
    private IDictionary<int, IList<TCSkin>> m_TCSkins;

    private const string k_TCCacheFolderName = "TCApps";

    private const string k_TCSkinsCacheFolderName = "Skins";

    private const string k_TCDefaultSkinCacheFolderNameSuffix = "__DefaultSkin";

    private const string k_TCSkinConfigFileName = "config.xml";

    private const string k_SettingsHeaderImageName = "SettingsHeader.png";

    private const string k_SettingsLargeIconName = "SettingsLargeIcon_90x90.png";

    private const string k_SettingsSkinBackgroundImageName = "SkinBackground.jpg";

    private const string k_MessageBoxHeaderImageName = "MessageBoxHeader.png";

    private const string k_SettingsSkinPreviewImageName = "SkinPreview.png";

    private const string k_SettingsSkinThumbImageName = "SkinThumbnail.jpg";

    private PurplizerServiceModelBase IxneviaChatServiceModel { get { return (PurplizerServiceModelBase)LoginSession.Instance.IxneviaChatService.Model; } }

    private static readonly ILogger s_Logger = LogHelper.GetLogger();

    /// <summary>
    /// This instance initializer can read TRIAL_TIME_DEFAULT even though it is declared below,
    /// because static fields are initialized before any instance is built.
    /// </summary>
    private TimeSpan m_TrialTime = TRIAL_TIME_DEFAULT;

    private static readonly TimeSpan TRIAL_TIME_DEFAULT = TimeSpan.FromMinutes(15);

    private static readonly TimeSpan HIGHLIGHT_AT_TIMELEFT = TimeSpan.FromMinutes(1);

    // helper class to hold resolution settings
    private TCUsageData m_UsageData;

    // process actions in an orderly manner
    private ActionQueue m_Actions;

    private string m_IxneviaTCCacheFolder;

    private bool m_Intialized;

    #region Events

    /// <summary>
    /// Bubbled event indicating TC's trial has changed.
    /// </summary>
    public event EventHandler<TCTrialTimerStateEventArgs> TCTrialStateChanged;

    /// <summary>
    /// TrialOver stays in force until something sets NoTrial (game termination or a redeemed
    /// add-in), because updateTrialStateByCurrentGame never moves TrialOver back to TrialRunning.
    /// </summary>
    eTCTrialState m_TrialState;

    /// <summary>
    /// Bubbled event indicating the guidance state has changed (on/off)
    /// </summary>
    public event EventHandler<TCGuidanceStateEventArgs> TCGuidanceStateChanged;

    private void onTCGuidanceStateChanged(bool i_ShowGuidance)
    {
      var eh = TCGuidanceStateChanged;
      if(eh != null)
      {
        eh(this, new TCGuidanceStateEventArgs
        {
          ShowGuidace = i_ShowGuidance
        });
      }
    }

    /// <summary>
    /// Bubbled event notifying when Skin change is requested.
    /// </summary>
    public event EventHandler<TCSkinChangeEventArgs> SkinChangeRequested;

    private void onSkinChangeRequested(TCSkinChangeEventArgs i_Args)
    {
      var eh = SkinChangeRequested;
      if (eh != null)
      {
        eh(this, i_Args);
      }
    }

    public event EventHandler TCEverDisplayedIngame;

    #endregion Events

    #region Public Methods

    /// <summary>
    /// Computed lazily and recomputed only while the cached path is null or empty; the folder
    /// itself is not created here.
    /// </summary>
    public string IxneviaTCCacheFolder
    {
      get
      {
        if (string.IsNullOrEmpty(m_IxneviaTCCacheFolder))
          initTCCacheFolder();

        return m_IxneviaTCCacheFolder;
      }
    }

    public TimeSpan TrialTime
    {
      get
      {
        return m_TrialTime;
      }

      // Clamps the trial to at most the 15-minute default: setting 20 minutes stores 15, while
      // setting 5 minutes stores 5.
      set
      {
        m_TrialTime = (value < TRIAL_TIME_DEFAULT) ? value : TRIAL_TIME_DEFAULT;
      }
    }

    public TimeSpan HighlightTrialAtTimeLeft
    {
      get
      {
        return HIGHLIGHT_AT_TIMELEFT;
      }
    }

    /// <summary>
    /// Unhandled exceptions on the queue's dispatcher are only logged, so they do not propagate out
    /// of the queue.
    /// </summary>
    public TCManager(ISynchronizationContext i_SyncContext)
    {
      m_Actions = new ActionQueue(i_SyncContext, typeof(TCManager).Name, false);

      m_Actions.ThreadDispatcherUnhandledException += (s, e) =>
      {
        LogInfo("Error occured: " + e.Exception.ToLongString());
      };
    }

    [DllImport("user32.dll")]
    public static extern int GetSystemMetrics(int nIndex);

    private const int SM_DIGITIZER = 94;

    private const int SM_MAXIMUMTOUCHES = 95;

    private const int NID_INTEGRATED_TOUCH = 0x00000001;

    private const int NID_EXTERNAL_TOUCH = 0x00000002;

    private const int NID_INTEGRATED_PEN = 0x00000004;

    private const int NID_EXTERNAL_PEN = 0x00000008;

    private const int NID_MULTI_INPUT = 0x00000040;

    private const int NID_READY = 0x00000080;

    /// <summary>
    /// Subscribes every event handler this class relies on and creates the stabilized-games list,
    /// so no handler runs and startTouchControlFlow cannot be reached safely before this call.
    /// </summary>
    public void Initialize()
    {
      LogInfo("Initializing TCManager");
      m_Intialized = true;
      // Goes through setTrialState, which returns early when the state already equals NoTrial;
      // otherwise it re-enables the control and raises TCTrialStateChanged with the timer hidden.
      setTrialState(eTCTrialState.NoTrial);
      gameClassIDsForGamesWhoseFrameRateHasBeenStabilizedOnce = new List<int>();

      LoginSession.Instance.GamesManager.GameExecuted += gamesManager_GameExecuted;
      LoginSession.Instance.OverlayService.TouchControlEvent += OverlayService_TouchControlEvent;
      LoginSession.Instance.OverlayService.Model.StateChanged += Model_StateChanged;
      LoginSession.Instance.OverlayService.Model.InForegroundChanged += Model_InForegroundChanged;
      LoginSession.Instance.OverlayService.ResolutionChanged += OverlayService_ResolutionChanged;
      LoginSession.Instance.GamesManager.GameTerminated += GamesManager_GameTerminated;
      IxneviaChatServiceModel.StateChanged += IxneviaChatServiceModel_StateChanged;
      LoginSession.Instance.AppsManager.AppRedeemed += AppsManager_AppRedeemed;
    }

    private void IxneviaChatServiceModel_StateChanged(object sender, EventArgs e)
    {
      updateTrialStateByCurrentGame();
    }

    /// <summary>
    /// Redemption can be reported on any thread, so the handler re-posts itself to the WPF
    /// dispatcher and only evaluates the trial state once it runs on that thread.
    /// </summary>
    private void AppsManager_AppRedeemed(string i_AppId)
    {
      if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
      {
        Application.Current.Dispatcher.BeginInvoke(new Action<string>(AppsManager_AppRedeemed), i_AppId);
      }
      else
      {
        updateTrialStateByCurrentGame();
      }
    }

    /// <summary>
    /// Only updates usage data that is already tracking a game; a resolution change between games
    /// is dropped.
    /// </summary>
    private void OverlayService_ResolutionChanged(object sender, ResolutionChangeEventArgs e)
    {
      if(m_UsageData != null)
      {
        m_UsageData.GameResolution = string.Format("{0}x{1}", e.Width, e.Height);
      }
    }

    /// <summary>
    /// Class ids of running games whose frame rate has been reported good at least once; foreground
    /// changes re-run guidance only for games in this list, and game termination removes the id.
    /// </summary>
    private List<int> gameClassIDsForGamesWhoseFrameRateHasBeenStabilizedOnce;

    /// <summary>
    /// Acts only when the changed property is the good-frame-rate flag and that flag is now true,
    /// and then only if a game is currently being played.
    /// </summary>
    private void Model_StateChanged(object i_Sender, eOverlayStateChangedProperty i_Property)
    {
      var bHasPropertyBeenChanged = eOverlayStateChangedProperty.HadGoodFrameRateWhileInForeground == i_Property;
      if (bHasPropertyBeenChanged && LoginSession.Instance.OverlayService.Model.HadGoodFrameRateWhileInForeground)
      {
        GameInfo currentlyPlayedGame = LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame();
        if (currentlyPlayedGame != null)
        {
          onGameHasGoodFrameRate(currentlyPlayedGame);
        }
      }
    }

    private void onGameHasGoodFrameRate(GameInfo i_GameInfo)
    {
      startTouchControlFlow(i_GameInfo, true);
    }

    /// <summary>
    /// Does nothing for a game without touch-control settings; otherwise it records the game as
    /// stabilized (without duplicates) and applies its settings.
    /// </summary>
    private void startTouchControlFlow(GameInfo i_GameInfo, bool i_ExecuteGuidanceLogicIfNecessary)
    {
      TCSettings tcSettings = getTCSettingsForGameInfo(i_GameInfo);
      if (tcSettings != null)
      {
        var gameClassId = i_GameInfo.GetGameClassId();
        if (!gameClassIDsForGamesWhoseFrameRateHasBeenStabilizedOnce.Contains(gameClassId))
        {
          gameClassIDsForGamesWhoseFrameRateHasBeenStabilizedOnce.Add(gameClassId);
        }
        applyTCSettings(tcSettings, i_ExecuteGuidanceLogicIfNecessary);
      }
    }

    /// <summary>
    /// With guidance already handled, the control is shown only when auto-enable is on; with
    /// guidance pending, the guidance layer is shown only if the caller asks for it.
    /// </summary>
    private void applyTCSettings(TCSettings i_TCSettings, bool i_ExecuteGuidanceLogicIfNecessary)
    {
      if (i_TCSettings == null)
      {
        return;
      }
      if (i_TCSettings.HasInGameGuidanceBeenHandled)
      {
        if (i_TCSettings.AutoEnabled)
        {
          showTouchControl();
        }
      }
      else if (i_ExecuteGuidanceLogicIfNecessary)
      {
        executeInGameGuidanceLogic(i_TCSettings, true);
      }
    }

    private void showTouchControl()
    {
      // An expired trial blocks showing the control, whichever path asks for it.
      if (m_TrialState == eTCTrialState.TrialOver)
      {
        return;
      }

      LoginSession.Instance.OverlayService.SetTouchControlEnabled(true);
      LoginSession.Instance.OverlayService.SetTouchControl_Visible(true);
    }

    /// <summary>
    /// Returns false with a null id when no game is playing or the game has no touch-control
    /// settings with a matching installed extension.
    /// </summary>
    public static bool TryGetCurrentGameTCAddInId(out string i_AddInId)
    {
      i_AddInId = null;
      GameInfo currentGameInfo = LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame();
      if (currentGameInfo == null)
      {
        return false;
      }

      return tryGetGameTCAddInId(currentGameInfo, out i_AddInId);
    }

    private static bool tryGetGameTCAddInId(GameInfo i_GameInfo, out string io_AddInId)
    {
      io_AddInId = null;
      if (i_GameInfo == null)
      {
        return false;
      }

      TCSettings tcSettings = getTCSettingsForGameInfo(i_GameInfo);
      if (tcSettings == null)
      {
        // no TCSettings for the gameinfo
        return false;
      }

      io_AddInId = tcSettings.AddInId;
      return true;
    }

    /// <summary>
    /// Ends and drops the usage session and removes the game from the stabilized list, so guidance
    /// is not re-run on a later foreground change until the frame rate is reported good again.
    /// </summary>
    private void GamesManager_GameTerminated(GameInfo i_GameInfo)
    {
      if (m_UsageData != null)
      {
        m_UsageData.EndGame();
      }

      m_UsageData = null;

      // remove it from the stabilized values. when the next game executes ,we need to send the data from the beginning
      if (i_GameInfo != null)
      {
        var gameClassID = i_GameInfo.GetGameClassId();
        if (gameClassIDsForGamesWhoseFrameRateHasBeenStabilizedOnce.Contains(gameClassID))
        {
          gameClassIDsForGamesWhoseFrameRateHasBeenStabilizedOnce.Remove(gameClassID);
        }
      }

      //reset Trial
      setTrialState(eTCTrialState.NoTrial);
    }

    private void Model_InForegroundChanged(object sender, IxneVia.BL.Interfaces.EventArgs.ForegroundChangedEventArgs e)
    {
      // Leaving the foreground hides the guidance layer but leaves it unhandled, so it can
      // reappear when the game returns.
      if (!e.IsInForeground)
      {
        hideInGameGuidanceWithoutMarkingHandled();
      }
      else
      {
        GameInfo gameInfo = LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame();
        if (gameInfo != null)
        {
          int gameClassId = gameInfo.GetGameClassId();
          // Guidance is re-shown only for games that already passed the good-frame-rate check;
          // executeInGameGuidanceLogic still skips games whose guidance was handled.
          if (gameClassIDsForGamesWhoseFrameRateHasBeenStabilizedOnce.Contains(gameClassId))
          {
            TCSettings settings = getTCSettingsForGameInfo(gameInfo);
            if (settings != null)
            {
              executeInGameGuidanceLogic(settings, true);
            }
          }
        }
      }
    }

    /// <summary>
    /// A skin-change request only raises SkinChangeRequested for the current game; any other event
    /// is treated as a visibility change of the control.
    /// </summary>
    public void OverlayService_TouchControlEvent(object sender, TouchControlEventArgs e)
    {
      LogInfo("Touch control event received - Skin change requested:{0}, Touch control visible:{1}", e.SkinChangeRequested, e.TouchControlVisible);
      if (e.SkinChangeRequested)
      {
        // Launch TCSettingsApp
        if (LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame() != null)
        {
          TCSkinChangeEventArgs args = new TCSkinChangeEventArgs { GameInfo = LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame() };
          onSkinChangeRequested(args);
        }
      }
      else
      {
        // Log skin visibility change 
        if (m_UsageData != null)
        {
          m_UsageData.SwitchSkinVisibleState(e.TouchControlVisible);
        }
        if (e.TouchControlVisible)
        {
          // save TC ever displayed ingame state.
          TCSettings settings = getTCSettingsForCurrentGameInfo();
          if (settings != null)
          {
            // Uses the default of not showing guidance, so the control becoming visible hides any
            // pending guidance and marks it handled and saved.
            executeInGameGuidanceLogic(settings);
          }
          // The global ever-displayed flag is written and saved only on its first change to true;
          // TCEverDisplayedIngame is still raised on every visible event.
          if (!SettingsBL.StaticGeneral.WasTCEverDisplayedIngame.Value)
          {
            SettingsBL.StaticGeneral.WasTCEverDisplayedIngame.Value = true;
            SettingsBL.StaticGeneral.SaveAsync();
          }

          if (TCEverDisplayedIngame != null)
          {
            TCEverDisplayedIngame(this, EventArgs.Empty);
          }

          // Visibility is the point at which the trial starts running for an unredeemed add-in.
          updateTrialStateByCurrentGame();
        }
      }
    }

    TCSettings m_FakeTCSettings;

    /// <summary>
    /// Built once and reused; it requires m_TCSkins to already hold at least one entry with at
    /// least one skin, whose first skin is registered under the fake settings' GameClassId and
    /// selected.
    /// </summary>
    private TCSettings getFakeTCSettings()
    {
      if (m_FakeTCSettings == null)
      {
        m_FakeTCSettings = new TCSettings()
        {
          AutoEnabled = true,
          AddInId = "FAKE",
          HasInGameGuidanceBeenHandled = true
        };

        m_TCSkins.Add(m_FakeTCSettings.GameClassId, new List<TCSkin>() { m_TCSkins.First().Value[0] });
        m_FakeTCSettings.SelectedSkinName = m_TCSkins[m_FakeTCSettings.GameClassId][0].Name;
      }

      return m_FakeTCSettings;
    }

    private static TCSettings getTCSettingsForCurrentGameInfo()
    {
      GameInfo currentGameInfo = LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame();
      if (currentGameInfo == null)
      {
        return null;
      }

      return getTCSettingsForGameInfo(currentGameInfo);
    }

    /// <summary>
    /// Requires both a persisted settings list and an installed extension targeting the game's
    /// class id; settings for a game whose extension is gone yield null here, unlike
    /// GetTCSettingsByGameClassId, which checks only the settings list.
    /// </summary>
    private static TCSettings getTCSettingsForGameInfo(GameInfo i_GameInfo)
    {
      // Check if TCSettings list is null
      TCSettings TCSettingsForCurrentGame = null;

      if (SettingsBL.StaticTC.TCSettings.Value != null)
      {
        int gameClassId = i_GameInfo.GetGameClassId();

        ExtensionData extData = TCManager.GetExtensionDataByGameClassId(gameClassId);

        // Check if an addin with the right TargetedGameClassId exists
        if (extData != null)
        {
          TCSettingsForCurrentGame = SettingsBL.StaticTC.TCSettings.Value.FirstOrDefault(settings => settings.GameClassId == gameClassId);
        }
      }

      return TCSettingsForCurrentGame;
    }

    private void gamesManager_GameExecuted(GameInfo i_GameInfo)
    {
      onGameExecuted(i_GameInfo);
    }

    /// <summary>
    /// Linear scan returning the first extension whose Data is TouchControlSettings for the class
    /// id; extensions with other data types are skipped.
    /// </summary>
    public static ExtensionData GetExtensionDataByGameClassId(int i_GameClassId)
    {
      ExtensionData[] exts = LoginSession.Instance.ExtensionDataManager.GetExtensions();

      // find the addin id that is targeted to this game
      foreach (ExtensionData extData in exts)
      {
        TouchControlSettings tcSettings = extData.Data as TouchControlSettings;
        if (tcSettings != null && tcSettings.GameClassID == i_GameClassId)
        {
          return extData;
        }
      }

      return null;
    }

    /// <summary>
    /// Runs the game-start flow only for games with touch-control settings and a matching
    /// extension; skins are fetched only when this game's skins are not already cached.
    /// </summary>
    private void onGameExecuted(GameInfo i_GameInfo)
    {
      TCSettings tcSettings = getTCSettingsForGameInfo(i_GameInfo);
      if (tcSettings != null)
      {
        LogInfo("Initializing touch control for {0}", i_GameInfo.GameTitle);
        if (m_TCSkins == null || !m_TCSkins.ContainsKey(i_GameInfo.GetGameClassId()))
        {
          ExtensionData extData = TCManager.GetExtensionDataByGameClassId(i_GameInfo.GetGameClassId());
          if (extData != null)
          {
            fetchSkinsForTCApp(tcSettings, extData);
          }
        }
        // Usage tracking is restarted here with the persisted sound and skin values and the
        // control marked hidden, so each game session is logged from a clean state.
        LogInfo("Auto launch:{0}, Sound enabled:{1}, Selected Skin:{2}", tcSettings.AutoEnabled, tcSettings.SoundEnabled, tcSettings.SelectedSkinName);
        // new usage data started
        m_UsageData = new TCUsageData();
        // save current resolution
        m_UsageData.GameResolution = ResolutionManager.NativeResolutionHeight + "x" + ResolutionManager.NativeResolutionWidth;
        // start a new game.
        m_UsageData.StartGame(i_GameInfo.GetGameClassId());
        m_UsageData.SetSoundsEnabled(tcSettings.SoundEnabled);
        m_UsageData.SwitchSkin(tcSettings.SelectedSkinName);
        m_UsageData.SwitchSkinVisibleState(false);

        // must be called when the game was launched
        LoginSession.Instance.OverlayService.SetTouchControlEnabled(true);

        // Applies the persisted sound preference to the overlay before any skin configuration is
        // loaded.
        LoginSession.Instance.OverlayService.SetTouchControlSound(tcSettings.SoundEnabled);

        // load the last selected touch control (from its http path)
        TCSkin tcSkin = GetSkin(tcSettings, tcSettings.SelectedSkinName);
        // A selected skin name that no longer matches any fetched skin ends the game-start flow
        // without loading a configuration after usage data has already been started.
        if (tcSkin == null)
        {
          s_Logger.LogWarning("TCSkin is null");
          return;
        }

        // Loads the skin's configuration file, built from the extension's folder on disk, using
        // the two-argument overload with false as its second argument.
        LoginSession.Instance.OverlayService.LoadTouchControlConfiguration(tcSkin.SkinPath, false);
      }
    }

    private void initTCCacheFolder()
    {
      m_IxneviaTCCacheFolder = Path.Combine(SettingsManager.IxneviaAppDataFolder, k_TCCacheFolderName);

      if (!Directory.Exists(m_IxneviaTCCacheFolder))
      {
        s_Logger.LogInfo("BaseWindowTCSettingsVM: appsettings directory not found: " + m_IxneviaTCCacheFolder);
      }
    }

    /// <summary>
    /// Does nothing when the current game has no touch-control add-in; a redeemed add-in ends any
    /// trial, and an unredeemed one starts it unless it has already run out.
    /// </summary>
    private void updateTrialStateByCurrentGame()
    {
      string addinId;
      if(!TryGetCurrentGameTCAddInId(out addinId))
      {
        return;
      }

      bool isRedeemed = LoginSession.Instance.AppsManager.IsAppRedeemed(addinId);
      if(isRedeemed)
      {
        setTrialState(eTCTrialState.NoTrial);
      }
      else
      {
        if (m_TrialState != eTCTrialState.TrialOver)
        {
          setTrialState(eTCTrialState.TrialRunning);
        }
      }
    }

    /// <summary>
    /// Repeated requests for the current state are ignored, so the enable/disable calls and events
    /// below fire only on real transitions.
    /// </summary>
    private void setTrialState(eTCTrialState i_TrialState)
    {
      if (m_TrialState == i_TrialState)
      {
        return;
      }

      m_TrialState = i_TrialState;

      // Only TrialOver disables the control, passing false as an extra second argument; both other
      // states re-enable it.
      if (m_TrialState == eTCTrialState.TrialOver)
      {
        // Hide TC when TrialOver
        LoginSession.Instance.OverlayService.SetTouchControlEnabled(false, false);
      }
      else
      {
        // Reactivate TC in case it is disabled
        LoginSession.Instance.OverlayService.SetTouchControlEnabled(true);
      }

      switch (m_TrialState)
      {
        // Reapplying settings here is what shows the control again after a redemption ends a
        // trial, subject to the auto-enable and guidance rules in applyTCSettings.
        case eTCTrialState.NoTrial:
          // Basically, the current game does not have a TCSettings.
          // Also, this state fires when the user bought the current game.
          TCSettings settings = getTCSettingsForCurrentGameInfo();
          if (settings != null)
          {
            applyTCSettings(settings, true);
          }
          if (TCTrialStateChanged != null)
          {
            TCTrialStateChanged(this, new TCTrialTimerStateEventArgs { ShowTrialTimer = false });
          }
          break;
        case eTCTrialState.TrialRunning:
          // firing event only.
          // we expect applyTCSettings to have been invoked before this event.
          if (TCTrialStateChanged != null)
          {
            TCTrialStateChanged(this, new TCTrialTimerStateEventArgs { ShowTrialTimer = true });
          }
          break;
        case eTCTrialState.TrialOver:
          LoginSession.Instance.OverlayService.SetTouchControl_Visible(false);
          break;
      }
    }

    public static void LogInfo(string i_Message, params object[] i_Args)
    {
      s_Logger.LogInfo(i_Message, i_Args);
    }

    #endregion Public Methods

    #region internal Methods

    /// <summary>
    /// Removes only the first persisted settings entry with this add-in id and saves; cached skins
    /// for the game are left in place.
    /// </summary>
    internal void RemoveTCApp(string i_AddInID)
    {
      TCSettings tcSettings = SettingsBL.StaticTC.TCSettings.Value.FirstOrDefault(settings => settings.AddInId == i_AddInID);
      if (tcSettings != null)
      {
        SettingsBL.StaticTC.TCSettings.Value.Remove(tcSettings);
        SettingsBL.StaticTC.SaveAsync();
      }
    }

    /// <summary>
    /// For a game already running when this is called, it runs the game-start flow and then the
    /// touch-control flow, showing guidance only if the overlay is currently in the foreground.
    /// </summary>
    public void HandleRunningGame()
    {
      GameInfo currentGameInfo = LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame();
      if (currentGameInfo != null)
      {
        onGameExecuted(currentGameInfo);       
        var isInForeground = LoginSession.Instance.OverlayService.Model.InForeground;
        startTouchControlFlow(currentGameInfo, isInForeground);
      }
    }

    // This function is called when a new touch control oe-addin is installed.
    // Will not initialize a TCApp if it exist.
    public void InitializeTCApp(string i_AddinId, int i_GameId, bool i_ShowJoystickNotification, ExtensionData i_ExtData)
    {
      // Lets installation happen before normal initialization by wiring the event handlers on
      // demand.
      if (!m_Intialized)
      {
        Initialize();
      }
      LogInfo("Initializing TC app {0} (game id: {1})", i_AddinId, i_GameId);
      //gameinfos sorted by title. first one should be the main giame, and not modloaders and other DLCs etc
      GameInfo mainGameInfo = LoginSession.Instance.GamesManager.GetGameInfosClassID(i_GameId).FirstOrDefault();

      // Existing settings are kept as they are; new ones get the defaults below and are added to
      // the persisted list before their fields are filled, then saved.
      TCSettings tcSettings = TCManager.GetTCSettingsByGameClassId(i_GameId);
      if (tcSettings == null)
      {
        tcSettings = new TCSettings();
        SettingsBL.StaticTC.TCSettings.Value.Add(tcSettings);
        // Defaults:
        tcSettings.ShowJoystickNotification = i_ShowJoystickNotification;
        tcSettings.GameClassId = i_GameId;
        tcSettings.AddInId = i_AddinId;
        tcSettings.AutoEnabled = true;
        tcSettings.SoundEnabled = false;
        SettingsBL.StaticTC.SaveAsync();
      }
      // Check if skin names were changed in the new version

      // NOTICE: will happen only when a new TC App is installed !!!
      fetchSkinsForTCApp(tcSettings, i_ExtData);

      if (string.IsNullOrEmpty(tcSettings.SelectedSkinName))
      {
        if (m_TCSkins.ContainsKey(tcSettings.GameClassId))
        {
          if (m_TCSkins[tcSettings.GameClassId].Count > 0)
          {
            // Cannot return null here: fetchSkinsForTCApp marks exactly one skin as default
            // whenever it stores a non-empty list.
            TCSkin tcSkin = m_TCSkins[tcSettings.GameClassId].FirstOrDefault(skin => skin.IsDefault);
            tcSettings.SelectedSkinName = tcSkin.Name;
            s_Logger.LogInfo("setting selected skin to '{0}'", tcSettings.SelectedSkinName);
          }
          else
          {
            s_Logger.LogWarning("TC settings skin count is 0");
          }
        }
        else
        {
          s_Logger.LogWarning("skins does not contain settings for game class id " + tcSettings.GameClassId);
        }
      }
      else
      {
        s_Logger.LogWarning("selected skin name is null or empty");
      }
    }

    /// <summary>
    /// A name that matches no skin yields null, which the other overload ignores with a warning;
    /// settings are saved either way.
    /// </summary>
    public void ChangeSkin(string i_SkinName, GameInfo i_GameInfo)
    {
      TCSettings tcSettings = TCManager.GetTCSettingsByGameClassId(i_GameInfo.GetGameClassId());
      if (tcSettings != null)
      {
        TCSkin tcSkin = GetSkin(tcSettings, i_SkinName);

        ChangeSkin(tcSkin, i_GameInfo);
        SettingsBL.StaticTC.SaveAsync();
      }
    }

    /// <summary>
    /// Persists the new skin name for any game, but updates usage data and reloads the overlay
    /// configuration only when that game is the one being played.
    /// </summary>
    public void ChangeSkin(TCSkin i_Skin, GameInfo i_GameInfo)
    {
      if (i_Skin == null)
      {
        s_Logger.LogWarning("Attempted to changed skin to null. Ignoring change attempt.");
        return;
      }

      TCSettings tcSettings = TCManager.GetTCSettingsByGameClassId(i_GameInfo.GetGameClassId());
      if (tcSettings != null)
      {
        string selectedSkinName = i_Skin.Name;
        tcSettings.SelectedSkinName = selectedSkinName;
        LogInfo("Selected skin changed in settings: " + selectedSkinName + ", for game: " + i_GameInfo.GameTitle);

        if (isCurrentlyPlayedGame(i_GameInfo))
        {
          // Log skin  state
          if (m_UsageData != null)
          {
            m_UsageData.SwitchSkin(selectedSkinName);
          }
          // load the last selected touch control (from its http path)
          LoginSession.Instance.OverlayService.LoadTouchControlConfiguration(i_Skin.SkinPath);
        }
      }
    }

    /// <summary>
    /// Stores the preference for any game; usage data and the live overlay sound change only for
    /// the game being played, and the settings are saved in both cases.
    /// </summary>
    public void SetSoundEnabled(bool i_Enabled, GameInfo i_GameInfo)
    {
      TCSettings tcSettings = TCManager.GetTCSettingsByGameClassId(i_GameInfo.GetGameClassId());
      if (tcSettings != null)
      {
        tcSettings.SoundEnabled = i_Enabled;
        LogInfo("Set sound enabled in settings: " + i_Enabled + ", for game: " + i_GameInfo.GameTitle);

        if (isCurrentlyPlayedGame(i_GameInfo))
        {
          // update usage data
          if (m_UsageData != null)
          {
            m_UsageData.SetSoundsEnabled(i_Enabled);
          }
          LoginSession.Instance.OverlayService.SetTouchControlSound(i_Enabled);
        }
        SettingsBL.StaticTC.SaveAsync();
      }
    }

    /// <summary>
    /// Only persists the choice; the control is not shown or hidden now, and the value takes effect
    /// the next time settings are applied.
    /// </summary>
    public void SetAutoLaunchForGame(bool i_IsAutoLaunchChecked, GameInfo i_GameInfo)
    {
      TCSettings tcSettings = TCManager.GetTCSettingsByGameClassId(i_GameInfo.GetGameClassId());
      if (tcSettings != null)
      {
        tcSettings.AutoEnabled = i_IsAutoLaunchChecked;
        LogInfo("Set auto launch in settings: " + i_IsAutoLaunchChecked + ", for game: " + i_GameInfo.GameTitle);
        SettingsBL.StaticTC.SaveAsync();
      }
    }

    /// <summary>
    /// Checks only the persisted settings list, so a game whose settings remain after its extension
    /// is gone still counts as installed.
    /// </summary>
    public bool IsTouchControlInstalledForThisGame(GameInfo i_GameInfo)
    {
      bool isTCInstalled = false;
      if (i_GameInfo != null)
      {
        TCSettings tcSettings = TCManager.GetTCSettingsByGameClassId(i_GameInfo.GetGameClassId());
        isTCInstalled = (tcSettings != null);
      }

      return isTCInstalled;
    }

    /// <summary>
    /// True exactly in the case where applyTCSettings will not auto-show the control: guidance
    /// already handled and auto-enable off.
    /// </summary>
    public bool ShouldShowTCInGameWelcomeMessage(GameInfo i_GameInfo)
    {
      bool shouldShow = false;
      if (i_GameInfo != null)
      {
        TCSettings tcSettings = TCManager.GetTCSettingsByGameClassId(i_GameInfo.GetGameClassId());

        if (tcSettings != null)
        {
          shouldShow = !tcSettings.AutoEnabled && tcSettings.HasInGameGuidanceBeenHandled;
        }
      }

      return shouldShow;
    }

    /// <summary>
    /// Shows the control after the welcome message is dismissed, unless the trial has run out.
    /// </summary>
    public void InGameWelcomeMessageHandled()
    {
      showTouchControl();
    }

    public bool DoesCurrentGameRequireGamepadControlDeviceSetting()
    {
      bool gameRequiresGamepad = false;
      var currentGameInfo = LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame();
      if (currentGameInfo != null)
      {
        var tcSettings = getTCSettingsForGameInfo(currentGameInfo);
        if (tcSettings != null)
        {
          gameRequiresGamepad = tcSettings.ShowJoystickNotification;
        }
      }

      return gameRequiresGamepad;
    }

    /// <summary>
    /// Disables and hides the control and keeps it blocked until the state returns to NoTrial.
    /// </summary>
    public void TrialTimeOver()
    {
      setTrialState(eTCTrialState.TrialOver);
    }

    /// <summary>
    /// Matches the name exactly and case-sensitively; returns null when the game has no skins or
    /// none has that name.
    /// </summary>
    public TCSkin GetSkin(TCSettings i_TCSettings, string i_SkinName)
    {
      s_Logger.LogInfo("TCManager.GetSkin.  i_SkinName: " + (i_SkinName ?? "<null>"));

      IList<TCSkin> skins = GetSkins(i_TCSettings);
      if (skins != null)
      {
        return skins.FirstOrDefault(skin => skin.Name == i_SkinName);
      }

      return null;
    }

    /// <summary>
    /// Fetches skins on demand when the cache lacks this game, which replaces any other game's
    /// cached skins; returns either a non-empty list or null.
    /// </summary>
    public IList<TCSkin> GetSkins(TCSettings i_TCSettings)
    {
      IList<TCSkin> skins = null;

      if (m_TCSkins == null || !m_TCSkins.ContainsKey(i_TCSettings.GameClassId))
      {
        s_Logger.LogInfo("TCManager.GetSkins. m_Skins was is null (1). GameClassId: " + i_TCSettings.GameClassId);
        ExtensionData extData = TCManager.GetExtensionDataByGameClassId(i_TCSettings.GameClassId);
        if (extData != null)
        {
          fetchSkinsForTCApp(i_TCSettings, extData);
        }
        else
        {
          s_Logger.LogWarning("Could not find extension data by game class id.");
        }
      }

      if (m_TCSkins != null &&
          m_TCSkins.ContainsKey(i_TCSettings.GameClassId) &&
          m_TCSkins[i_TCSettings.GameClassId].Count > 0)
      {
        skins = m_TCSkins[i_TCSettings.GameClassId];
      }
      return skins;
    }

    #endregion internal Methods

    #region private Methods

    private void fetchSkinsForTCApp(TCSettings i_TCSettings, ExtensionData i_ExtData)
    {
      s_Logger.LogInfo("fetching skins for TC App " + i_ExtData.Metadata.Name);
      if (m_TCSkins == null)
      {
        s_Logger.LogInfo("creating new skins list");
        m_TCSkins = new Dictionary<int, IList<TCSkin>>();
      }
      else
      {
        s_Logger.LogInfo("clearing skins list");
        m_TCSkins.Clear();
      }

      // The direct cast throws InvalidCastException if the extension's data is not
      // TouchControlSettings.
      TouchControlSettings tcSettings = (TouchControlSettings)i_ExtData.Data;

      IList<TCSkin> newSkins = new List<TCSkin>(tcSettings.Skins.Count);

      String defaultSkinName = tcSettings.DefaultSkinName;

      // A configured default that names no existing skin is discarded so the loop below falls back
      // to the first skin. Example: skins A and B with default C gives C, reset to null, then A
      // becomes the default.
      if (defaultSkinName != null && !tcSettings.Skins.ContainsKey(defaultSkinName))
      {
        defaultSkinName = null;
      }

      foreach (var i_Skin in tcSettings.Skins)
      {
        if (defaultSkinName == null)
        {
          defaultSkinName = i_Skin.Key;
        }

        TCSkin newTCSkin = new TCSkin
        {
          Name = i_Skin.Key,
          PreviewImagePath = GeneralUtils.ConvertBitmapToImageSourceAndFreeze(i_Skin.Value.PreviewImagePath),
          PreviewThumbnailPath = GeneralUtils.ConvertBitmapToImageSourceAndFreeze(i_Skin.Value.IconPath),
          SkinPath = Path.Combine(i_ExtData.PathOnDisk, i_Skin.Value.ConfigFilePath),
          IsDefault = i_Skin.Key == defaultSkinName
        };

        newSkins.Add(newTCSkin);
      }

      s_Logger.LogInfo("added {0} skins to skins dictionary for TC Settings for game class id {1}", newSkins.Count, i_TCSettings.GameClassId);
      // An add-in with no skins leaves no entry for the game, so GetSkins returns null and
      // onGameExecuted later loads no configuration.
      if (newSkins.Count > 0)
      {
        m_TCSkins[i_TCSettings.GameClassId] = newSkins;
      }
    }

    /// <summary>
    /// The id is split on underscores; when it ends in a true/false flag, the class id is the
    /// second-to-last part, otherwise it is the last. Example: "x_123_true" gives "123", and
    /// "x_123" gives "123".
    /// </summary>
    public static string GetGameClassIdFromTCWidgetId(string i_WidgetId)
    {
      string[] widgetIdParts = i_WidgetId.Split(new char[] { '_' });
      if (i_WidgetId.ToLower().EndsWith("true") || i_WidgetId.ToLower().EndsWith("false"))
      {
        // No showJoystickNotification parameter
        return widgetIdParts[widgetIdParts.Length - 2];
      }
      return widgetIdParts[widgetIdParts.Length - 1];
    }

    /// <summary>
    /// Parses the last underscore-separated part as a bool, ignoring case; an id without such a
    /// flag, for example "x_123", falls back to false.
    /// </summary>
    public static bool GetShowJoystickNotificationFromTCWidgetId(string i_WidgetId)
    {
      bool showJoystickNotification = false;

      string[] widgetIdParts = i_WidgetId.Split(new char[] { '_' });
      if (widgetIdParts.Length >= 1)
      {
        string showJoystickNotificationString = widgetIdParts[widgetIdParts.Length - 1];
        showJoystickNotification = safeBool(showJoystickNotificationString, false);
      }

      return showJoystickNotification;
    }

    private static bool safeBool(string i_value, bool i_DefaultValue)
    {
      bool result;
      if (Boolean.TryParse(i_value, out result))
      {
        return result;
      }

      return i_DefaultValue;
    }

    /// <summary>
    /// Returns the first persisted settings entry for the class id, or null when the list is
    /// missing or has no match; the extension is not checked.
    /// </summary>
    public static TCSettings GetTCSettingsByGameClassId(int i_GameClassId)
    {
      // Check if TCSettings list is null
      if (SettingsBL.StaticTC.TCSettings.Value == null)
      {
        return null;
      }

      foreach (TCSettings tc in SettingsBL.StaticTC.TCSettings.Value)
      {
        if (tc.GameClassId == i_GameClassId)
        {
          return tc;
        }
      }

      return null;
    }

    /// <summary>
    /// Compares by game class id, so different GameInfo objects for the same class count as the
    /// current game.
    /// </summary>
    private static bool isCurrentlyPlayedGame(GameInfo i_GameInfo)
    {
      bool isCurrentlyPlayedGame = false;
      GameInfo gameInfo = LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame();
      if (gameInfo != null && gameInfo.GetGameClassId() == i_GameInfo.GetGameClassId())
      {
        isCurrentlyPlayedGame = true;
      }

      return isCurrentlyPlayedGame;
    }

    /// <summary>
    /// Requires bit 0x1 in the digitizer metric and at least 4 touch points. Example: digitizer
    /// 0x41 with 10 touches gives true; the same digitizer with 2 touches gives false.
    /// </summary>
    public static bool DoesSystemSupportTC()
    {
      int attach = TCManager.GetSystemMetrics(TCManager.SM_DIGITIZER);
      int maximumTouches = TCManager.GetSystemMetrics(TCManager.SM_MAXIMUMTOUCHES);

      // touch control plugin requires at least this number of supported touch points, as defined in touch control documentation
      int k_SupportedMaximumTouches = 4;

      const int k_TCSupportedTouchPoints = 0x00000001;

      return ((k_TCSupportedTouchPoints & attach) > 0) && !(maximumTouches < k_SupportedMaximumTouches);
    }

    private void executeInGameGuidanceLogic(TCSettings i_TCSettings, bool i_ShouldShowGuidance = false)
    {
      executeInGameGuidanceLogic(i_TCSettings, i_ShouldShowGuidance, i_ShowControlsAfterHidingGuidance: false);
    }

    /// <summary>
    /// Acts only while guidance is unhandled. Hiding marks guidance handled, saves it and
    /// optionally shows the control, while showing leaves it unhandled so the layer can come back
    /// later.
    /// </summary>
    private void executeInGameGuidanceLogic(TCSettings i_TCSettings, bool i_ShouldShowGuidance, bool i_ShowControlsAfterHidingGuidance)
    {
      if (!i_TCSettings.HasInGameGuidanceBeenHandled)
      {
        LogInfo("Executing in-game guidance logic- {0} guidance", i_ShouldShowGuidance ? "Showing" : "Hiding");
        onTCGuidanceStateChanged(i_ShouldShowGuidance);
        if (!i_ShouldShowGuidance)
        {
          if (i_ShowControlsAfterHidingGuidance)
          {
            showTouchControl();
          }

          i_TCSettings.HasInGameGuidanceBeenHandled = true;
          SettingsBL.StaticTC.SaveAsync();

        }
        else
        {
          // deactivating touch control when guidance is up
          LoginSession.Instance.OverlayService.SetOverlayControlMode(eControlMode.On);
        }
      }
    }

    /// <summary>
    /// Raises the hidden guidance state without touching the handled flag, unlike
    /// executeInGameGuidanceLogic.
    /// </summary>
    private void hideInGameGuidanceWithoutMarkingHandled()
    {
      onTCGuidanceStateChanged(false);
    }

    /// <summary>
    /// Hides the guidance, shows the control (subject to the trial) and marks guidance handled for
    /// the current game; it does nothing when no game with touch-control settings is playing.
    /// </summary>
    public void CloseInGameGuidanceLayerAndMarkeHandled()
    {
      GameInfo currentGameInfo = LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame();
      if (currentGameInfo != null)
      {
        TCSettings tcSettings = getTCSettingsForGameInfo(currentGameInfo);
        if (tcSettings != null)
        {
          executeInGameGuidanceLogic(tcSettings, false, true);
        }
      }
    }
    #endregion private Methods
  }
}
