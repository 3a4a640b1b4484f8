/*
 * Drives the Skype instant-messaging panel of a WPF client, exposing dependency properties that
 * the view binds to for call state, audio levels, the game-audio lever and buddy selections, and
 * turning events from the shared login session into view-state changes. On the first connect,
 * doConnectToService creates the screen view model. Each connect then subscribes to attachment and
 * connection events and sets the state through InitViewStateStatus. Entering the Connected state
 * runs hookToLogicLayerAfterLogin, which subscribes to conference and call events, and
 * doDisconnect removes those subscriptions again. Handlers that can be raised off the UI thread
 * re-post themselves through the Dispatcher before touching dependency properties, and call
 * volume, call mute and game volume flow both ways between this class and the session's
 * SystemAudioManager.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Interactivity;
using IxneVia.BL.Interfaces;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.Core.Utils;
using IxneVia.Client.Core.Windows;
using IxneVia.Client.BL.Framework.Settings;
using System.ComponentModel;
using IxneVia.BL.Interfaces.EventArgs;

using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.SkypeAdapters;
using IxneVia.Client.BL.Managers;
using System.Windows.Threading;

namespace IxneVia.Client.Core.ViewModels
{
  ///////////////////////////////////////////////////////////////////////
  // Class Name:          IMSkypeViewModel
  // Purpose:             UI controller of IMSkype screen
  ///////////////////////////////////////////////////////////////////////
  public sealed class IMSkypeViewModel : BaseIMViewModel
  {
    #region DP(Dependency Properties), Member Variables

    // Static members
    private static Type s_thisType = typeof(IMSkypeViewModel);
    private static readonly ILogger s_Logger = LogHelper.GetLogger();

    /// <summary>
    /// Filled by the GameIcon setter, which wraps each non-null icon in a new ImageBrush. It is
    /// cleared only by DisableGameLever.
    /// </summary>
    public static readonly DependencyProperty GameIconBrushProperty = DependencyProperty.Register("GameIconBrush", typeof(ImageBrush), s_thisType, new PropertyMetadata(null));
    /// <summary>
    /// Mirrors SysAudioManger.GameSessionEnabled on every volume-properties event. DisableGameLever
    /// forces it back to false.
    /// </summary>
    public static readonly DependencyProperty GameLeverEnabledProperty = DependencyProperty.Register("GameLeverEnabled", typeof(bool), s_thisType, new PropertyMetadata(false));

    public static readonly DependencyProperty WindowResizeModeProperty = DependencyProperty.Register("WindowResizeMode", typeof(ResizeMode), s_thisType);
    public static readonly DependencyProperty WindowSizeToContentProperty = DependencyProperty.Register("WindowSizeToContent", typeof(SizeToContent), s_thisType);
    public static readonly DependencyProperty AttachmentScreenVisibilityProperty = DependencyProperty.Register("AttachmentScreenVisibility", typeof(Visibility), s_thisType);
    public static readonly DependencyProperty SkypeScreenVisibilityProperty = DependencyProperty.Register("SkypeScreenVisibility", typeof(Visibility), s_thisType);
    public static readonly DependencyProperty VoiceCallOptionOnSelectedBuddiesProperty = DependencyProperty.Register("VoiceCallOptionOnSelectedBuddies", typeof(VoiceCallManager.eCurrentApplicableActions), s_thisType);
    /// <summary>
    /// The default dictionary is created once at registration and, as with any WPF metadata
    /// default, shared by every instance that never assigns the property. The callback runs only
    /// when the property is given a different dictionary reference, not when items inside the
    /// current one change.
    /// </summary>
    public static readonly DependencyProperty RecentlyContactedSelectedProperty = DependencyProperty.Register("RecentlyContactedSelected", typeof(BOCDictionary<ICallable>), s_thisType, new PropertyMetadata(new BOCDictionary<ICallable>(), RecentlyContactedSelected_Changed));
    public static readonly DependencyProperty PendingAuthorizationAccountsSelectedProperty = DependencyProperty.Register("PendingAuthorizationAccountsSelected", typeof(BOCDictionary<ICallable>), s_thisType, new PropertyMetadata(new BOCDictionary<ICallable>(), PendingAuthorizationAccountsSelected_Changed));
    public static readonly DependencyProperty ConferenceParticipantsProperty = DependencyProperty.Register("ConferenceParticipants", typeof(BOCDictionary<ICallable>), s_thisType);
    public static readonly DependencyProperty SelectedBuddiesInActiveCallPanelProperty = DependencyProperty.Register("SelectedBuddiesInActiveCallPanel", typeof(BOCDictionary<ICallable>), s_thisType);
    public static readonly DependencyProperty CurrentCallerProperty = DependencyProperty.Register("CurrentCaller", typeof(ICallable), s_thisType);
    public static readonly DependencyProperty OnlineStatusProperty = DependencyProperty.Register("OnlineStatus", typeof(eOnlineStatus), s_thisType, new PropertyMetadata(eOnlineStatus.Online));
    public static readonly DependencyProperty RecentlyContactedProperty = DependencyProperty.Register("RecentlyContacted", typeof(ICollectionView), s_thisType);
    public static readonly DependencyProperty PendingAuthorizationAccountsProperty = DependencyProperty.Register("PendingAuthorizationAccounts", typeof(ICollectionView), s_thisType);
    /// <summary>
    /// No default is given, so the value starts at the type default of 0. The callback fires only
    /// on a real change and copies the new value into the session's SystemAudioManager.
    /// </summary>
    public static readonly DependencyProperty CallVolumeProperty = DependencyProperty.Register("CallVolume", typeof(float), s_thisType, new PropertyMetadata(CallVolumeChanged));
    public static readonly DependencyProperty CallMuteProperty = DependencyProperty.Register("CallMute", typeof(bool), s_thisType, new PropertyMetadata(CallMuteChanged));
    public static readonly DependencyProperty GameVolumeProperty = DependencyProperty.Register("GameVolume", typeof(float), s_thisType, new PropertyMetadata(GameVolumeChanged));
    public static readonly DependencyProperty GameMuteProperty = DependencyProperty.Register("GameMute", typeof(bool), s_thisType, new PropertyMetadata(GameMuteChanged));
    /// <summary>
    /// Starts expanded (true) and has no change callback, so it is purely view state.
    /// </summary>
    public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), s_thisType, new FrameworkPropertyMetadata(true, null));

    // Non static members
    private SkypeScreenViewModel _skypeViewModel;
    private GetWindowRect m_OldGetWindowRect;
    private bool hookToSkypeOnlyOnce;
    /// <summary>
    /// Plain backing field rather than a dependency property. The view sees the icon through
    /// GameIconBrush, which the GameIcon setter derives from it.
    /// </summary>
    private ImageSource m_GameIcon;
    #endregion

    #region Initializations

    internal void initialize()
    {
    }

    #endregion

    /// <summary>
    /// In the designer the constructor returns before initialize, so no runtime setup runs there.
    /// </summary>
    internal IMSkypeViewModel()
    {
      if (UIHelper.IsInDesignTime) return;
      initialize();
    }

    /// <summary>
    /// The base handler runs first. Every transition into Connected then calls
    /// hookToLogicLayerAfterLogin, and that method's flag stops repeated transitions from
    /// subscribing twice.
    /// </summary>
    protected override void OnIMViewStateChanged(DependencyPropertyChangedEventArgs i_DPChangedEventArgs)
    {
      base.OnIMViewStateChanged(i_DPChangedEventArgs);
      if (IMViewState == eViewStates.Connected)
      {
        hookToLogicLayerAfterLogin();
      }
    }

    #region Properties (get; set)

    protected override string IMViewStateControlStyleName
    {
      get { return "StyleIMControlIMViewStates_Skype"; }
    }

    protected override string IMServiceToggableIconStyleName
    {
      get { return "StyleMultiIMToggableServiceIcon_Skype"; }
    }

    public override string MarketPlacePackageID { get { return "Skype"; } }

    /// <summary>
    /// The base class reads its buddy list from the session's Skype-specific buddy collection,
    /// looked up on each access.
    /// </summary>
    protected override BOCDictionary<ICSAccount> modelBuddies
    {
      get { return LoginSession.Instance.BuddiesManager.SkypeBuddies; }
    }

    public override eIMServiceID IMServiceID
    {
      get { return eIMServiceID.Skype; }
    }

    private SkypeService skypeService
    {
      get { return LoginSession.Instance.SkypeService; }
    }

    private GetWindowRect oldGetWindowRect
    {
      get { return m_OldGetWindowRect; }
    }

    /// <summary>
    /// The setter does nothing when the same reference is assigned again. Assigning null updates
    /// the field but leaves GameIconBrush untouched, so the old brush stays visible unless it is
    /// cleared separately.
    /// </summary>
    public ImageSource GameIcon
    {
      get
      {
        return m_GameIcon;
      }
      set
      {
        if (m_GameIcon != value)
        {
          m_GameIcon = value;
          if (value != null)
            GameIconBrush = new ImageBrush(m_GameIcon);
        }
      }
    }

    /// <summary>
    /// GameIconBrush must be nulled explicitly after GameIcon, because the GameIcon setter never
    /// clears the brush.
    /// </summary>
    public void DisableGameLever()
    {
      GameLeverEnabled = false;
      GameIcon = null;
      GameIconBrush = null;
    }

    public ImageBrush GameIconBrush
    {
      get { return (ImageBrush)GetValue(GameIconBrushProperty); }
      set { SetValue(GameIconBrushProperty, value); }
    }

    public bool GameLeverEnabled
    {
      get { return (bool)GetValue(GameLeverEnabledProperty); }
      set { SetValue(GameLeverEnabledProperty, value); }
    }

    public float GameVolume
    {
      get { return (float)GetValue(GameVolumeProperty); }
      set { SetValue(GameVolumeProperty, value); }
    }

    public bool GameMute
    {
      get { return (bool)GetValue(GameMuteProperty); }
      set { SetValue(GameMuteProperty, value); }
    }

    public ResizeMode WindowResizeMode
    {
      get { return (ResizeMode)GetValue(WindowResizeModeProperty); }
      set { SetValue(WindowResizeModeProperty, value); }
    }

    public SizeToContent WindowSizeToContent
    {
      get { return (SizeToContent)GetValue(WindowSizeToContentProperty); }
      set { SetValue(WindowSizeToContentProperty, value); }
    }

    public Visibility AttachmentScreenVisibility
    {
      get { return (Visibility)GetValue(AttachmentScreenVisibilityProperty); }
      set { SetValue(AttachmentScreenVisibilityProperty, value); }
    }

    public Visibility SkypeScreenVisibility
    {
      get { return (Visibility)GetValue(SkypeScreenVisibilityProperty); }
      set { SetValue(SkypeScreenVisibilityProperty, value); }
    }

    public SkypeScreenViewModel SkypeViewModel { get { return _skypeViewModel; } }

    /// <summary>
    /// Resolved from the session on every access rather than cached, so it follows whatever manager
    /// instance the session currently holds.
    /// </summary>
    public SystemAudioManager SysAudioManger { get { return LoginSession.Instance.SystemAudioManager; } }

    public ICallable CurrentCaller
    {
      get { return (ICallable)GetValue(CurrentCallerProperty); }
      set { SetValue(CurrentCallerProperty, value); }
    }

    public BOCDictionary<ICallable> ConferenceParticipants
    {
      get { return (BOCDictionary<ICallable>)GetValue(ConferenceParticipantsProperty); }
      set { SetValue(ConferenceParticipantsProperty, value); }
    }

    public BOCDictionary<ICallable> SelectedBuddiesInActiveCallPanel
    {
      get { return (BOCDictionary<ICallable>)GetValue(SelectedBuddiesInActiveCallPanelProperty); }
      set { SetValue(SelectedBuddiesInActiveCallPanelProperty, value); }
    }

    public BOCDictionary<ICallable> RecentlyContactedSelected
    {
      get { return (BOCDictionary<ICallable>)GetValue(RecentlyContactedSelectedProperty); }
      set { SetValue(RecentlyContactedSelectedProperty, value); }
    }

    public BOCDictionary<ICallable> PendingAuthorizationAccountsSelected
    {
      get { return (BOCDictionary<ICallable>)GetValue(PendingAuthorizationAccountsSelectedProperty); }
      set { SetValue(PendingAuthorizationAccountsSelectedProperty, value); }
    }

    public VoiceCallManager.eCurrentApplicableActions VoiceCallOptionOnSelectedBuddies
    {
      get { return (VoiceCallManager.eCurrentApplicableActions)GetValue(VoiceCallOptionOnSelectedBuddiesProperty); }
      set { SetValue(VoiceCallOptionOnSelectedBuddiesProperty, value); }
    }

    public ICollectionView RecentlyContacted
    {
      get { return (ICollectionView)GetValue(RecentlyContactedProperty); }
      set { SetValue(RecentlyContactedProperty, value); }
    }

    public ICollectionView PendingAuthorizationAccounts
    {
      get { return (ICollectionView)GetValue(PendingAuthorizationAccountsProperty); }
      set { SetValue(PendingAuthorizationAccountsProperty, value); }
    }

    public eOnlineStatus OnlineStatus
    {
      get { return (eOnlineStatus)GetValue(OnlineStatusProperty); }
      set { SetValue(OnlineStatusProperty, value); }
    }

    public float CallVolume
    {
      get { return (float)GetValue(CallVolumeProperty); }
      set { SetValue(CallVolumeProperty, value); }
    }

    public bool CallMute
    {
      get { return (bool)GetValue(CallMuteProperty); }
      set { SetValue(CallMuteProperty, value); }
    }

    public bool IsExpanded
    {
      get { return (bool)GetValue(IsExpandedProperty); }
      set { SetValue(IsExpandedProperty, value); }
    }

    /// <summary>
    /// These managers are also looked up on the session on each use, so handlers and the options
    /// calculation always talk to the session's current instances.
    /// </summary>
    private VoiceCallManager VoiceCallManager { get { return LoginSession.Instance.VoiceCallManager; } }
    private ChatRoomsManager ChatRoomsManager { get { return LoginSession.Instance.ChatRoomsManager; } }

    private bool ShouldShowUsingIxneviaPromo
    {
      get
      {
        return true;
      }
    }

    #endregion

    #region Actions - VoiceCallOptionOnSelectedBuddies

    /// <summary>
    /// Derives the call action the view offers for the current selection by asking VoiceCallManager
    /// about the callable subset of SelectedBuddies. OfType is lazy, so the filtered sequence is
    /// enumerated once by GetApplicableActions and again by Count.
    /// </summary>
    protected override void updateVoiceCallOptionsOnSelectedBuddies()
    {
      if (UIHelper.IsInDesignTime) return;
      var applicableAction = VoiceCallManager.eCurrentApplicableActions.NoSelectedAccounts;
      var selected = SelectedBuddies.OfType<ICallable>();
      applicableAction = VoiceCallManager.eCurrentApplicableActions.NoSelectedAccounts;
      // A failure in the manager is logged and swallowed, and the NoSelectedAccounts fallback
      // stays in place, so the view never sees an exception from this refresh.
      try
      {
        applicableAction = VoiceCallManager.GetApplicableActions(selected);
      }
      catch (Exception ex)
      {
        s_Logger.HandleCatch(ex, "Unable to determine options of selected buddies");
      }

      // The flags are tested with a bitwise AND, so any one of the three bits is enough. Example:
      // with 3 selected buddies of which 2 are ICallable, and a NotApplicable result, 2 != 3 and
      // the result becomes NoSelectedAccounts. If all 3 were callable, NotApplicable would be
      // kept.
      if ((applicableAction & (VoiceCallManager.eCurrentApplicableActions.NotApplicable
        | VoiceCallManager.eCurrentApplicableActions.Undetermined
        | VoiceCallManager.eCurrentApplicableActions.ClientFailedToCall)) != 0
        && selected.Count() != SelectedBuddies.Count())
      {
        applicableAction = VoiceCallManager.eCurrentApplicableActions.NoSelectedAccounts;
      }

      // Assigning the dependency property pushes the computed action to any bound controls.
      VoiceCallOptionOnSelectedBuddies = applicableAction;
    }

    private void saveCurrentWindowSize(bool i_AtStartup = false)
    {

    }

    private void restoreLastSavedWindowSize()
    {
     
    }

    /// <summary>
    /// Both selection callbacks are registered only on this type, so the cast of d holds. A new
    /// selection dictionary recomputes the available call action.
    /// </summary>
    private static void RecentlyContactedSelected_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((IMSkypeViewModel)d).updateVoiceCallOptionsOnSelectedBuddies();
    }

    private static void PendingAuthorizationAccountsSelected_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((IMSkypeViewModel)d).updateVoiceCallOptionsOnSelectedBuddies();
    }

    #endregion

    #region Actions - Presence

    private static void CallVolumeChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
    {
      var val = (float)Convert.ToDouble(args.NewValue);
      LoginSession.Instance.SystemAudioManager.CallVolume = val;
    }

    /// <summary>
    /// Same flow as the volume callback, for the mute flag.
    /// </summary>
    private static void CallMuteChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
    {
      var val = Convert.ToBoolean(args.NewValue);
      LoginSession.Instance.SystemAudioManager.CallMute = val;
    }

    /// <summary>
    /// Forwards game volume changes to the audio manager in the same way.
    /// </summary>
    private static void GameVolumeChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
    {
      var val = (float)Convert.ToDouble(args.NewValue);
      LoginSession.Instance.SystemAudioManager.GameVolume = val;
    }

    private static void GameMuteChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
    {
    }


    private static void CurrentUserStatus_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
    }

    #endregion



    /// <summary>
    /// Subscribes before reading, so the view starts with the manager's current levels, and any
    /// change after subscription arrives through the event.
    /// </summary>
    internal void hookToSystemAudioEvents()
    {
      SysAudioManger.RegisterToVolumePropertiesChangedEvent(SystemAudioManager_CallVolumePropertiesChanged);
      getCallVolumeProperties();
    }

    /// <summary>
    /// Each assignment that changes a value triggers the matching dependency-property callback,
    /// which writes the value back into SysAudioManger. GameMute is not refreshed here.
    /// </summary>
    private void getCallVolumeProperties()
    {
      CallVolume = SysAudioManger.CallVolume;
      GameVolume = SysAudioManger.GameVolume;
      CallMute = SysAudioManger.CallMute;
    }

    /// <summary>
    /// Copies the manager's game icon into GameIcon, which rebuilds GameIconBrush only when the
    /// icon is non-null.
    /// </summary>
    private void SysAudioManger_VolumeIconsChanged(object sender, EventArgs e)
    {
      GameIcon = SysAudioManger.GameIcon;
    }

    /// <summary>
    /// The audio manager may raise this event on a worker thread. The call is re-queued onto the UI
    /// thread and returns, and the second pass then updates the lever state and the levels.
    /// </summary>
    private void SystemAudioManager_CallVolumePropertiesChanged(object sender, EventArgs e)
    {
      if (!CheckAccess())
      {
        Dispatcher.BeginInvoke((Action)(() => this.SystemAudioManager_CallVolumePropertiesChanged(sender, e)));
        return;
      }
      GameLeverEnabled = SysAudioManger.GameSessionEnabled;
      s_Logger.LogVerbose("Skype view model - GameLeverEnabled = " + GameLeverEnabled);
      getCallVolumeProperties();
    }

    /// <summary>
    /// Runs only after a first connect has created SkypeViewModel. It removes the attachment,
    /// connection, conference and call handlers, and resets the flag so the next Connected state
    /// subscribes again. It also persists that Skype should not connect on startup, with the save
    /// running asynchronously. Model_PropertyChanged stays attached, matching its one-time
    /// subscription in doConnectToService.
    /// </summary>
    protected override void doDisconnect()
    {
      if (SkypeViewModel != null)
      {
        SkypeViewModel.ClientAttachmentStatusChanged -= SkypeViewModel_ClientAttachmentStatusChanged;
        LoginSession.Instance.SkypeService.Model.ConnectionStatusChanged -= SkypeService_ConnectionStatusChanged;
        VoiceCallManager.CurrentConferenceParticipants.CollectionChanged -= ConferenceParticipants_CollectionChanged;
        VoiceCallManager.VoiceCallEvent -= VoiceCallManager_VoiceCallEvent;
        hookToSkypeOnlyOnce = false;

        SettingsBL.StaticGeneral.SkypeSettingsPage_ConnectOnStartup.Value = false;
        SettingsBL.StaticGeneral.SaveAsync();
      }
    }

    protected override void doConnectToService()
    {
      // The SkypeScreenViewModel and the model property handler are created only on the first
      // connect. Every call re-attaches the attachment and connection handlers without stacking
      // them, and refreshes the view state.
      if (SkypeViewModel == null)
      {

        // The base class receives the session's Skype service before the screen view model is
        // built.
        AccountServiceBase = LoginSession.Instance.SkypeService;
        _skypeViewModel = new SkypeScreenViewModel();
        LoginSession.Instance.SkypeService.Model.PropertyChanged += new PropertyChangedEventHandler(Model_PropertyChanged);
      }

      if (SkypeViewModel != null)
      {
        bool skypeInstalled = true;
        SkypeViewModel.ClientAttachmentStatusChanged -= SkypeViewModel_ClientAttachmentStatusChanged;
        SkypeViewModel.ClientAttachmentStatusChanged += SkypeViewModel_ClientAttachmentStatusChanged;
        LoginSession.Instance.SkypeService.Model.ConnectionStatusChanged -= SkypeService_ConnectionStatusChanged;
        LoginSession.Instance.SkypeService.Model.ConnectionStatusChanged += SkypeService_ConnectionStatusChanged;
        

        // After attaching, InitViewStateStatus aligns IMViewState with the model's current
        // connection flag, without waiting for the next event.
        SkypeViewModel.AttachToSkype(skypeInstalled);
        InitViewStateStatus();
      }
    }

    /// <summary>
    /// Only the LoggedInUser property name is handled, compared as a string. Changes to any other
    /// model property are ignored.
    /// </summary>
    void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if(e.PropertyName == "LoggedInUser")
        LoggedInUser = LoginSession.Instance.SkypeService.Model.LoggedInUser;

    }

    #region Logic Layer event handlers
    private void hookToLogicLayerAfterLogin()
    {
      // This flag makes the subscriptions run once per connection.
      // OnIMViewStateChanged calls this method on every transition to Connected, and without the
      // flag each reconnect would attach the handlers again, so they would run several times per
      // event. doDisconnect resets the flag after removing the handlers.
      if (!hookToSkypeOnlyOnce) {
        hookToSkypeOnlyOnce = true;
        // Subscribing and then assigning ConferenceParticipants to the same live collection gives
        // the view the current participants immediately. Later changes arrive through the
        // collection handler.
        LoginSession.Instance.VoiceCallManager.CurrentConferenceParticipants.CollectionChanged += ConferenceParticipants_CollectionChanged;
        LoggedInUser = LoginSession.Instance.SkypeService.Model.LoggedInUser;
        VoiceCallManager.VoiceCallEvent += VoiceCallManager_VoiceCallEvent;
        ConferenceParticipants = LoginSession.Instance.VoiceCallManager.CurrentConferenceParticipants;
      }
    }

    /// <summary>
    /// Connection changes can arrive off the UI thread, so the handler re-posts itself to the
    /// Dispatcher before recomputing the view state.
    /// </summary>
    void SkypeService_ConnectionStatusChanged(object sender, EventArgs e)
    {
      if (!CheckAccess())
      {
        Dispatcher.BeginInvoke((Action)(() => this.SkypeService_ConnectionStatusChanged(sender, e)));
        return;
      }
      InitViewStateStatus();
    }

    /// <summary>
    /// Maps the model's connection flag to a view state. Connected while in AttachingToService
    /// leaves that state unchanged, connected in any other state becomes Connected, and not
    /// connected becomes Disconnected whatever the current state is. Setting Connected here also
    /// triggers OnIMViewStateChanged and the post-login hooks.
    /// </summary>
    public void InitViewStateStatus()
    {
      LoggedInUser = LoginSession.Instance.SkypeService.Model.LoggedInUser;

      if (LoginSession.Instance.SkypeService.Model.IsConnected)
      {
        if (IMViewState != eViewStates.AttachingToService)
        {
          IMViewState = eViewStates.Connected;
        }
      }
      else IMViewState = eViewStates.Disconnected;
    }

    /// <summary>
    /// The base class reads the live connection flag of the session's Skype model on each query.
    /// </summary>
    protected override bool IsConnectedToService
    {
      get
      {
        return skypeService.Model.IsConnected;
      }
    }

    private void ConferenceParticipants_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      // This Work-Around until we have DP collection property
      this.ConferenceParticipants = null;
      ConferenceParticipants = LoginSession.Instance.VoiceCallManager.CurrentConferenceParticipants;

      //Opens the Call Panel if we're part of a conversation
      if (ConferenceParticipants.Count > 0)
      {
        WindowsManager.Instance.OpenWindow<WindowCallPanel>();
      }
      else
      {
        this.Dispatcher.BeginInvoke((Action)(() =>
        {
          //Always close the call panel when we're not participate in a conversation
          WindowsManager.Instance.CloseWindow<WindowCallPanel>(false);
        }));
      }
    }
    void SkypeViewModel_ClientAttachmentStatusChanged(object sender, ClientAttachmentStatusEventArgs e)
    {
      // Browser notification may not be on the same thread as the UI thread.
      // Since this is a notification from the browser, the browser should be notified on the same thread.
      // Otherwise initialization is problematic.
      // Take care of it, when it happens.
      if (!CheckAccess())
      {
        Dispatcher.BeginInvoke((Action)(() => SkypeViewModel_ClientAttachmentStatusChanged(sender, e)));
        return;
      }

      // Attached maps to Connected, and every other attachment status maps to Disconnected. The
      // inequality checks skip redundant assignments, and entering Connected runs the post-login
      // subscriptions through OnIMViewStateChanged.
      if (e.ClientAttachmentStatus == eClientAttachmentStatus.Attached)
      {
        if (IMViewState != eViewStates.Connected)
        {
          IMViewState = eViewStates.Connected;
        }
      }
      else if (IMViewState != eViewStates.Disconnected)
      {
        IMViewState = eViewStates.Disconnected;
      }
    }

    /// <summary>
    /// Marshals to the UI thread first. Only a RingTone event changes state here, by exposing the
    /// ringing caller through CurrentCaller.
    /// </summary>
    private void VoiceCallManager_VoiceCallEvent(object sender, CallEventArgs e)
    {
      if (!CheckAccess())
      {
        Dispatcher.BeginInvoke((Action)(() => VoiceCallManager_VoiceCallEvent(sender, e)));
        return;
      }
      switch (e.CallEventType)
      {
        case eCallEventType.RingTone:
          CurrentCaller = VoiceCallManager.RingingCaller;
          break;
        case eCallEventType.TransferTarget:
          break;
        case eCallEventType.CallStatus:
          break;
        case eCallEventType.AudioStatus:
          break;
        case eCallEventType.QualityStat:
          break;
        case eCallEventType.NumMembers:
          break;
        case eCallEventType.Members:
          break;
        case eCallEventType.MemberChanged:
          break;
        case eCallEventType.MemberVideoChanged:
          break;
        case eCallEventType.ScreenShare:
          break;
        case eCallEventType.LocalScreenshareReady:
          break;
      }

      // Every call event, of any type, ends with a refresh of the available call action, because a
      // change in call state can change what the selected buddies allow.
      updateVoiceCallOptionsOnSelectedBuddies();
    }
    #endregion
  }

}
