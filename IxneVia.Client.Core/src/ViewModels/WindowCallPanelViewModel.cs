using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using IxneVia.BL.Interfaces.DataStructures;
using Enums = IxneVia.BL.Interfaces.Enums;
using InterfacesEvents = IxneVia.BL.Interfaces.EventArgs;
using IxneVia.Client.BL;
using MessageBox = System.Windows.MessageBox;
using IxneVia.Client.Core.Utils;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.BL.Interfaces.ObjectModel;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using IxneVia.Client.Core.Windows;
using System.Collections.Specialized;

namespace IxneVia.Client.Core.ViewModels
{
    public sealed class WindowCallPanelViewModel : BaseWindowViewModel
    {
        private static Type s_thisType = typeof(WindowCallPanelViewModel);
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        #region DependencyProperties

        public static readonly DependencyProperty GameIconBrushProperty =
            DependencyProperty.Register("GameIconBrush", typeof(ImageBrush), s_thisType, new PropertyMetadata(null));

        public static readonly DependencyProperty GameLeverEnabledProperty =
            DependencyProperty.Register("GameLeverEnabled", typeof(bool), s_thisType, new PropertyMetadata(false));

        public static readonly DependencyProperty ConferenceParticipantsProperty =
            DependencyProperty.Register(
            "ConferenceParticipants",
            typeof(ObservableCollection<IxneVia.BL.Interfaces.ObjectModel.ICallable>),
            s_thisType,
            new PropertyMetadata(new ObservableCollection<IxneVia.BL.Interfaces.ObjectModel.ICallable>())
            );

        public static readonly DependencyProperty SelectedBuddiesInActiveCallPanelProperty =
            DependencyProperty.Register("SelectedBuddiesInActiveCallPanel", typeof(BOCDictionary<ICallable>), s_thisType);

        public static readonly DependencyProperty OnlineStatusProperty =
            DependencyProperty.Register("OnlineStatus", typeof(Enums.eOnlineStatus), s_thisType, new PropertyMetadata(Enums.eOnlineStatus.Online));

        #region VoiceCallProperties

        public static readonly DependencyProperty CallVolumeProperty =
            DependencyProperty.Register("CallVolume",
            typeof(float),
            s_thisType,
            new PropertyMetadata(new PropertyChangedCallback(CallVolumeChanged)));

        public static readonly DependencyProperty CallMuteProperty =
            DependencyProperty.Register("CallMute",
            typeof(bool),
            s_thisType,
            new PropertyMetadata(new PropertyChangedCallback(CallMuteChanged)));

        public static readonly DependencyProperty GameVolumeProperty =
            DependencyProperty.Register("GameVolume",
            typeof(float),
            s_thisType,
            new PropertyMetadata(new PropertyChangedCallback(GameVolumeChanged)));

        public static readonly DependencyProperty GameMuteProperty =
            DependencyProperty.Register("GameMute",
            typeof(bool),
            s_thisType,
            new PropertyMetadata(new PropertyChangedCallback(GameMuteChanged)));

        public static readonly DependencyProperty IsPTTModeCheckedProperty =
            DependencyProperty.Register("IsPTTModeChecked",
            typeof(bool),
            s_thisType, new PropertyMetadata(new PropertyChangedCallback(IsPTTModeChecked_Changed)));

        #endregion
        public static readonly DependencyProperty IsCallInProgressProperty =
            DependencyProperty.Register("IsCallInProgress", typeof(bool), s_thisType);

        public static readonly DependencyProperty LoggedInUserProperty =
            DependencyProperty.Register("LoggedInUser", typeof(ICSAccount), s_thisType);

        public static readonly DependencyProperty LoggedInUserAsCallableProperty =
           DependencyProperty.Register("LoggedInUserAsCallable", typeof(ICallable), s_thisType);
        #endregion

        #region ctor

        public WindowCallPanelViewModel()
            : base("WindowCallPanel", true)//isMutable=true so this wndow won't get a shadow.
        {
            if (!UIHelper.IsInDesignTime)
            {
                this.VoiceCallManager.VoiceCallEvent += VoiceCallManager_VoiceCallEvent;

                this.ConferenceParticipants = LoginSession.Instance.VoiceCallManager.CurrentConferenceParticipants;
                this.ConferenceParticipants.CollectionChanged += this.ConferenceParticipants_CollectionChanged;

                LoginSession.Instance.SkypeService.Model.ConnectionStatusChanged += SkypeService_ConnectionStatusChanged;
                this.LoggedInUser = LoginSession.Instance.SkypeService.Model.LoggedInUser;
                this.LoggedInUserAsCallable = LoginSession.Instance.SkypeService.Model.LoggedInUser as ICallable;

                this.IsCallInProgress = this.ConferenceParticipants.Count > 0;
            }
            CloseWindowSequence = eCloseWindowSequence.Close;
        }
        
        private void SkypeService_ConnectionStatusChanged(object sender, EventArgs e)
        {
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => { SkypeService_ConnectionStatusChanged(sender, e); }));
                return;
            }
            this.LoggedInUser = LoginSession.Instance.SkypeService.Model.LoggedInUser;
            this.LoggedInUserAsCallable = LoginSession.Instance.SkypeService.Model.LoggedInUser as ICallable;
        }

        private void ConferenceParticipants_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.IsCallInProgress = this.ConferenceParticipants.Count > 0;
        }
        #endregion


        private void SysAudioManger_VolumeIconsChanged(object sender, EventArgs e)
        {
            this.GameIcon = SysAudioManger.GameIcon;
        }

        private ImageSource m_GameIcon;
        public ImageSource GameIcon
        {
            get { return this.m_GameIcon; }
            set
            {
                if (this.m_GameIcon != value)
                {
                    this.m_GameIcon = value;
                    if (value != null)
                    {
                        this.GameIconBrush = new ImageBrush(this.m_GameIcon);
                    }
                }
            }
        }

        public void DisableGameLever()
        {
            this.GameLeverEnabled = false;
            this.GameIcon = null;
            this.GameIconBrush = null;
        }

        public ImageBrush GameIconBrush
        {
            get { return (ImageBrush)GetValue(WindowCallPanelViewModel.GameIconBrushProperty); }
            set { SetValue(WindowCallPanelViewModel.GameIconBrushProperty, value); }
        }

        public bool GameLeverEnabled
        {
            get { return (bool)GetValue(WindowCallPanelViewModel.GameLeverEnabledProperty); }
            set { SetValue(WindowCallPanelViewModel.GameLeverEnabledProperty, value); }
        }

        void VoiceCallManager_VoiceCallEvent(object sender, InterfacesEvents.CallEventArgs e)
        {
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => { VoiceCallManager_VoiceCallEvent(sender, e); }));
                return;
            }
            switch (e.CallEventType)
            {
                case IxneVia.BL.Interfaces.Enums.eCallEventType.CapturingLeaved:
                    break;
                case IxneVia.BL.Interfaces.Enums.eCallEventType.CapturingJoined:
                    break;
                case IxneVia.BL.Interfaces.Enums.eCallEventType.GameCrushLeaved:
                    break;
                case IxneVia.BL.Interfaces.Enums.eCallEventType.GameCrushJoined:
                    break;
                case IxneVia.BL.Interfaces.Enums.eCallEventType.CallStarted:
                    {
                        break;
                    }
                case IxneVia.BL.Interfaces.Enums.eCallEventType.CallEndedByLocal:
                case IxneVia.BL.Interfaces.Enums.eCallEventType.CallEndedByRemote:
                        {
                            break;
                        }
                case IxneVia.BL.Interfaces.Enums.eCallEventType.CallNotEstablishedByRemote:
                {
                    break;
                }
                case IxneVia.BL.Interfaces.Enums.eCallEventType.CallQualityChanged:
                    break;
                case IxneVia.BL.Interfaces.Enums.eCallEventType.MissedCall:
                    break;
                case IxneVia.BL.Interfaces.Enums.eCallEventType.ParticipantJoinedCallFromAnotherEndpoint:
                    break;
                case IxneVia.BL.Interfaces.Enums.eCallEventType.ShareVideoQualityChanged:
                    break;
            }
        }

        private static void CallVolumeChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            LoginSession.Instance.SystemAudioManager.CallVolume = (float)System.Convert.ToDouble(args.NewValue);
        }
        private static void CallMuteChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            LoginSession.Instance.SystemAudioManager.CallMute = System.Convert.ToBoolean(args.NewValue);
        }

        public float GameVolume
        {
            get { return (float)GetValue(WindowCallPanelViewModel.GameVolumeProperty); }
            set { SetValue(WindowCallPanelViewModel.GameVolumeProperty, value); }
        }

        public bool GameMute
        {
            get { return (bool)GetValue(WindowCallPanelViewModel.GameMuteProperty); }
            set { SetValue(WindowCallPanelViewModel.GameMuteProperty, value); }
        }
      
        private static void GameVolumeChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            LoginSession.Instance.SystemAudioManager.GameVolume = (float)System.Convert.ToDouble(args.NewValue);
        }

        private static void GameMuteChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
        }

        private static void IsPTTModeChecked_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            bool NeedsToActivatePTTMode = (bool)(e.NewValue);
            if (NeedsToActivatePTTMode)
            {
                LoginSession.Instance.VoiceCallManager.VoiceStreamMode = IxneVia.Client.BL.Managers.VoiceCallManager.eVoiceStreamMode.PTTMode;
            }
            else
            {
                LoginSession.Instance.VoiceCallManager.VoiceStreamMode = IxneVia.Client.BL.Managers.VoiceCallManager.eVoiceStreamMode.LiveMode;
            }
        }

        public SystemAudioManager SysAudioManger
        {
            get { return LoginSession.Instance.SystemAudioManager; }
        }

        #region Voice call props
        public BOCDictionary<IxneVia.BL.Interfaces.ObjectModel.ICallable> ConferenceParticipants
        {
            get { return (BOCDictionary<IxneVia.BL.Interfaces.ObjectModel.ICallable>)GetValue(WindowCallPanelViewModel.ConferenceParticipantsProperty); }
            set { SetValue(WindowCallPanelViewModel.ConferenceParticipantsProperty, value); }
        }

        public BOCDictionary<IxneVia.BL.Interfaces.ObjectModel.ICallable> SelectedBuddiesInActiveCallPanel
        {
            get { return (BOCDictionary<IxneVia.BL.Interfaces.ObjectModel.ICallable>)GetValue(WindowCallPanelViewModel.SelectedBuddiesInActiveCallPanelProperty); }
            set { SetValue(WindowCallPanelViewModel.SelectedBuddiesInActiveCallPanelProperty, value); }
        }

        public IxneVia.BL.Interfaces.Enums.eOnlineStatus OnlineStatus
        {
            get { return (IxneVia.BL.Interfaces.Enums.eOnlineStatus)GetValue(WindowCallPanelViewModel.OnlineStatusProperty); }
            set { SetValue(WindowCallPanelViewModel.OnlineStatusProperty, value); }
        }
        
        #region CallVolumeProperties

        public float CallVolume
        {
            get { return (float)GetValue(WindowCallPanelViewModel.CallVolumeProperty); }
            set { SetValue(WindowCallPanelViewModel.CallVolumeProperty, value); }
        }

        public bool CallMute
        {
            get { return (bool)GetValue(WindowCallPanelViewModel.CallMuteProperty); }
            set { SetValue(WindowCallPanelViewModel.CallMuteProperty, value); }
        }

        public bool IsPTTModeChecked
        {
            get { return (bool)GetValue(WindowCallPanelViewModel.IsPTTModeCheckedProperty); }
            set
            {
                SetValue(WindowCallPanelViewModel.IsPTTModeCheckedProperty, value);
            }
        }

        #endregion

        public IxneVia.BL.Interfaces.ObjectModel.ICallable LoggedInUserAsCallable
        {
            get { return (IxneVia.BL.Interfaces.ObjectModel.ICallable)GetValue(WindowCallPanelViewModel.LoggedInUserAsCallableProperty); }
            set { SetValue(WindowCallPanelViewModel.LoggedInUserAsCallableProperty, value); }
        }

        public bool IsCallInProgress
        {
            get { return (bool)GetValue(WindowCallPanelViewModel.IsCallInProgressProperty); }
            set { SetValue(WindowCallPanelViewModel.IsCallInProgressProperty, value); }
        }

        public ICSAccount LoggedInUser
        {
            get { return (ICSAccount)GetValue(WindowCallPanelViewModel.LoggedInUserProperty); }
            set { SetValue(WindowCallPanelViewModel.LoggedInUserProperty, value); }
        }
        #endregion
        
        public VoiceCallManager VoiceCallManager { get { return LoginSession.Instance.VoiceCallManager; } }


        private ChatRoomsManager ChatRoomsManager { get { return LoginSession.Instance.ChatRoomsManager; } }


        internal void hookToSystemAudioEvents()
        {
            this.SysAudioManger.RegisterToVolumePropertiesChangedEvent(SystemAudioManager_CallVolumePropertiesChanged);
            getCallVolumeProperties();
        }

        private void getCallVolumeProperties()
        {
            CallVolume = SysAudioManger.CallVolume;
            GameVolume = SysAudioManger.GameVolume;
            CallMute = SysAudioManger.CallMute;
        }

        private void SystemAudioManager_CallVolumePropertiesChanged(object sender, EventArgs e)
        {
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => { SystemAudioManager_CallVolumePropertiesChanged(sender, e); }));
                return;
            }

            GameLeverEnabled = SysAudioManger.GameSessionEnabled;
            s_Logger.LogVerbose("Skype view model - GameLeverEnabled = " + GameLeverEnabled);
            getCallVolumeProperties();
        }

        public VoiceCallManager.eVoiceStreamMode VoiceStreamMode
        {
            get
            {
                return this.VoiceCallManager.VoiceStreamMode;
            }
            set
            {
                this.VoiceCallManager.VoiceStreamMode = value;
            }
        }
    }
}
