/*
 * Drives the Facebook overlay window. Outside the designer it takes the session's FacebookService,
 * builds a newest-first view of its feed collection, signs in, and subscribes to service,
 * connection, internet and overlay-foreground events. When an event handler is called off the UI
 * thread, it first re-posts itself to the dispatcher. It then updates the bound dependency
 * properties and usually calls ComputeWindowContentStateAndLoginState, which turns internet state,
 * Facebook connection and the empty-feed preloader flag into WindowContentState and LoginState.
 * Sharing either posts ShareString as a status or uploads a pending screen capture with it, then
 * pulses ShouldResetShareText true and back to false.
 */
using System;
using System.ComponentModel;

using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.Core.Locales;
using IxneVia.Client.Core.Commands;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.BL.FacebookAdapters;
using IxneVia.Client.Core.Utils;
using IxneVia.Client.BL.ObjectModel;
using IxneVia.Client.BL;
using System.Windows.Threading;
using IxneVia.Client.BL.Managers;
using IxneVia.BL.Interfaces;
using IxneVia.BL.Interfaces.AccountServices;
using Newtonsoft.Json.Linq;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.Client.Core.Helpers;

namespace IxneVia.Client.Core.ViewModels
{
    public sealed class WindowFacebookViewModel : BaseWindowViewModel
    {
        #region Dependecy properties

        /// <summary>
        /// Owner type passed to every DependencyProperty.Register call below.
        /// </summary>
        static readonly Type s_thisType = typeof(WindowFacebookViewModel);

        public static readonly DependencyProperty ScreenCaptureProperty =
             DependencyProperty.Register("ScreenCapture", typeof(ScreenCapture), s_thisType);

        public static readonly DependencyProperty FeedsRetreivalStatusProperty =
            DependencyProperty.Register("FeedsRetreivalStatus", typeof(eFeedsRetreivalStatus), s_thisType);

        public static readonly DependencyProperty IsRetrievingOldFeedsProperty =
            DependencyProperty.Register("IsRetrievingOldFeeds", typeof(bool), s_thisType);

        public static readonly DependencyProperty UploadingPictureStatusProperty =
            DependencyProperty.Register("UploadingPictureStatus", typeof(eUploadingPictureStatus), s_thisType);

        /// <summary>
        /// Defaults to true; the constructor and the foreground handler set it false while the
        /// overlay is in front of a current game whose renderer is DirectX13.
        /// </summary>
        public static readonly DependencyProperty ScreenCaptureEnabledProperty =
            DependencyProperty.Register("ScreenCaptureEnabled", typeof(bool), s_thisType,
            new PropertyMetadata(true));

        public static readonly DependencyProperty IsConnectedProperty =
            DependencyProperty.Register("IsConnected", typeof(bool), s_thisType);

        public static readonly DependencyProperty FacebookFeedsProperty =
            DependencyProperty.Register("FacebookFeeds", typeof(ICollectionView), s_thisType);

        public static readonly DependencyProperty ShareStringProperty =
            DependencyProperty.Register("ShareString", typeof(string), s_thisType);

        public static readonly DependencyProperty FeedbackTextProperty =
            DependencyProperty.Register("FeedbackText", typeof(string), s_thisType);

        public static readonly DependencyProperty CommandShareButtonClickedProperty =
            DependencyProperty.Register("CommandShareButtonClicked", typeof(ICommand), s_thisType);

        public static readonly DependencyProperty CommandOlderPostsButtonClickedProperty =
            DependencyProperty.Register("CommandOlderPostsButtonClicked", typeof(ICommand), s_thisType);

        public static readonly DependencyProperty CommandButtonLeftClickedProperty =
            DependencyProperty.Register("CommandButtonLeftClicked", typeof(ICommand), s_thisType);

        /// <summary>
        /// The change callback turns each change to true into a short pulse that drops back to
        /// false.
        /// </summary>
        public static readonly DependencyProperty ShouldResetShareTextProperty =
            DependencyProperty.Register("ShouldResetShareText", typeof(bool), s_thisType,
            new PropertyMetadata(ShouldResetShareText_Changed));

        public ScreenCapture ScreenCapture
        {
            get { return (ScreenCapture)GetValue(ScreenCaptureProperty); }
            set { SetValue(ScreenCaptureProperty, value); }
        }

        public bool IsConnected
        {
            get { return (bool)GetValue(IsConnectedProperty); }
            set { SetValue(IsConnectedProperty, value); }
        }

        public eFeedsRetreivalStatus FeedsRetreivalStatus
        {
            get { return (eFeedsRetreivalStatus)GetValue(FeedsRetreivalStatusProperty); }
            set { SetValue(FeedsRetreivalStatusProperty, value); }
        }

        public bool IsRetrievingOldFeeds
        {
            get { return (bool)GetValue(IsRetrievingOldFeedsProperty); }
            set { SetValue(IsRetrievingOldFeedsProperty, value); }
        }

        public eUploadingPictureStatus UploadingPictureStatus
        {
            get { return (eUploadingPictureStatus)GetValue(UploadingPictureStatusProperty); }
            set { SetValue(UploadingPictureStatusProperty, value); }
        }

        public bool ScreenCaptureEnabled
        {
            get { return (bool)GetValue(ScreenCaptureEnabledProperty); }
            set { SetValue(ScreenCaptureEnabledProperty, value); }
        }

        public ICollectionView FacebookFeeds
        {
            get { return (ICollectionView)GetValue(FacebookFeedsProperty); }
            set { SetValue(FacebookFeedsProperty, value); }
        }

        public string ShareString
        {
            get { return (string)GetValue(ShareStringProperty); }
            set { SetValue(ShareStringProperty, value); }
        }

        public string FeedbackText
        {
            get { return (string)GetValue(FeedbackTextProperty); }
            set { SetValue(FeedbackTextProperty, value); }
        }

        public ICommand CommandShareButtonClicked
        {
            get { return (ICommand)GetValue(CommandShareButtonClickedProperty); }
            set { SetValue(CommandShareButtonClickedProperty, value); }
        }

        public ICommand CommandOlderPostsButtonClicked
        {
            get { return (ICommand)GetValue(CommandOlderPostsButtonClickedProperty); }
            set { SetValue(CommandOlderPostsButtonClickedProperty, value); }
        }

        public ICommand CommandButtonLeftClicked
        {
            get { return (ICommand)GetValue(CommandButtonLeftClickedProperty); }
            set { SetValue(CommandButtonLeftClickedProperty, value); }
        }

        public bool ShouldResetShareText
        {
            get { return (bool)GetValue(ShouldResetShareTextProperty); }
            set { SetValue(ShouldResetShareTextProperty, value); }
        }

        /// <summary>
        /// Acts only when the new value is true: a 100 ms DispatcherTimer starts, and its tick
        /// stops the timer and sets the property back to false, so bindings see true then false.
        /// That reset re-enters this callback, which does nothing for false, so the pulse does not
        /// repeat. Setting true while it is already true raises no change, so no new timer starts.
        /// </summary>
        private static void ShouldResetShareText_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var _this = d as WindowFacebookViewModel;

            if (_this.ShouldResetShareText == true)
            {
                _this.m_ResetTextTimer = new DispatcherTimer();
                _this.m_ResetTextTimer.Interval = TimeSpan.FromMilliseconds(100);
                _this.m_ResetTextTimer.Tick += new EventHandler((object obj, EventArgs args) =>
                    {
                        _this.m_ResetTextTimer.Stop();
                        _this.ShouldResetShareText = false;
                    }
                );
                _this.m_ResetTextTimer.Start();
            }
        }
        #endregion

        #region Members

        /// <summary>
        /// The session's Facebook service, assigned only outside design time; feeds, the connection
        /// model, posting and uploads all go through it.
        /// </summary>
        private FacebookService m_FacebookService;
        /// <summary>
        /// Pending screenshot; while non-null, shareToFacebook uploads it instead of posting plain
        /// text. It is cleared by cancelCapturePicture, which also runs when an upload completes.
        /// </summary>
        private IxneVia.Client.BL.ObjectModel.ScreenCapture m_ScreenCapture;

        /// <summary>
        /// True from the moment the feed collection was found empty until items are added or
        /// retrieval stops; it makes ComputeWindowContentStateAndLoginState show the preloader.
        /// </summary>
        private bool m_ShowEmptyFeedsListPreloader;
        /// <summary>
        /// Set by GetOlderPosts so that following retrieval status changes drive
        /// IsRetrievingOldFeeds; cleared once retrieval is no longer running.
        /// </summary>
        private bool m_IsRetrievingOldFeedsTriggered;

        private DispatcherTimer m_ResetTextTimer = new DispatcherTimer();

        #endregion

        public WindowFacebookViewModel()
            : base("WindowFacebook", true)
        {

            // In the designer none of the service wiring runs, so m_FacebookService stays null.
            if (!UIHelper.IsInDesignTime)
            {
                this.m_FacebookService = LoginSession.Instance.FacebookService;

                // IsConnected still holds its default false here, so this builds the feed view and
                // signs in but does not start retrieval; retrieval starts through the direct
                // handler call further down.
                ConnectAndStartFeedsRetreival();
                initializeEmptyFeedsPreloader();
                ComputeWindowContentStateAndLoginState();

                m_FacebookService.FeedsRetreivalStatusChanged += new EventHandler(m_FacebookService_FacebookFeedsRetreivalStatusChanged);
                m_FacebookService.Model.ConnectionStatusChanged += new EventHandler(m_FacebookService_ConnectionStatusChanged);

                LoginSession.Instance.InternetConnectionManager.InternetConnectionChanged += 
                    new EventHandler<InternetConnectionChangedEventArgs>(InternetConnectionManager_InternetConnectionChanged);

                LoginSession.Instance.OverlayService.Model.InForegroundChanged += 
                    new EventHandler<IxneVia.BL.Interfaces.EventArgs.ForegroundChangedEventArgs>(OverlayService_ForegroundChanged);
                // Same rule as OverlayService_ForegroundChanged, applied to the state at
                // construction; GetCurrentlyPlayedGame is called once for the null check and again
                // for the renderer.
                if (LoginSession.Instance.OverlayService.Model.InForeground &&
                    LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame() != null &&
                    LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame().GameRenderers == eGameRenderer.DirectX13)
                {
                    ScreenCaptureEnabled = false;
                }

                setCommandShareButtonClicked();
                setCommandOlderPostsButtonClicked();
                setCommandConnectButtonClicked();

                // The subscriptions above only catch later changes, so the handler runs once now.
                // It copies the model's connection state, recomputes the window state, and either
                // starts retrieval or, when not connected, re-arms the preloader and resets the
                // share text.
                m_FacebookService_ConnectionStatusChanged(this, EventArgs.Empty);
                
                CloseWindowSequence = eCloseWindowSequence.Close;
            }
        }

        /// <summary>
        /// Arms the preloader only when the service's feed collection is empty, and then watches it
        /// for the first added item; with feeds present the flag is left as it was.
        /// </summary>
        private void initializeEmptyFeedsPreloader()
        {
            if (m_FacebookService.FacebookFeeds.Count == 0)
            {
                m_ShowEmptyFeedsListPreloader = true;
                m_FacebookService.FacebookFeeds.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(FacebookFeeds_CollectionChanged);
            }
        }

        /// <summary>
        /// Removing a new delegate for the same method and target detaches the handler added by
        /// initializeEmptyFeedsPreloader.
        /// </summary>
        private void stopEmptyFeedsPreloader()
        {
            m_FacebookService.FacebookFeeds.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(FacebookFeeds_CollectionChanged);

            m_ShowEmptyFeedsListPreloader = false;
        }

        /// <summary>
        /// Only notifications that carry added items end the preloader; removals and resets without
        /// NewItems leave it running.
        /// </summary>
        private void FacebookFeeds_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null &&
                e.NewItems.Count > 0)
            {
                stopEmptyFeedsPreloader();
                ComputeWindowContentStateAndLoginState();
            }
        }

        /// <summary>
        /// Checks run in priority order and the first match wins. No internet gives Error. A
        /// disconnected Facebook model gives Login with StartLogin. An armed preloader gives Login
        /// with PreloaderOrNoPosts and marks feeds as being retrieved. Otherwise the window shows
        /// Main with FeedsList. Example: online, connected, with an empty list and the preloader
        /// armed, the window shows the preloader.
        /// </summary>
        public void ComputeWindowContentStateAndLoginState()
        {
            if (!LoginSession.Instance.InternetConnectionManager.IsConnectedToTheInternet)
            {
                WindowContentState = eWindowContentState.Error;
                return;
            }

            if (!this.m_FacebookService.Model.IsConnected)
            {
                WindowContentState = eWindowContentState.Login;
                LoginState = eViewLoginState.StartLogin;

                return;
            }

            if (m_ShowEmptyFeedsListPreloader)
            {
                WindowContentState = eWindowContentState.Login;
                LoginState = eViewLoginState.PreloaderOrNoPosts;
                FeedsRetreivalStatus = eFeedsRetreivalStatus.RetreivingFacebookFeeds;

                return;
            }

            WindowContentState = eWindowContentState.Main;
            LoginState = eViewLoginState.FeedsList;
        }

        /// <summary>
        /// Unlike the other handlers this one uses Dispatcher.Invoke, so a background caller waits
        /// until the UI-thread run finishes.
        /// </summary>
        private void m_FacebookService_ConnectionStatusChanged(object sender, EventArgs e)
        {
            if (!CheckAccess())
            {
                Dispatcher.Invoke((Action)(() => { m_FacebookService_ConnectionStatusChanged(sender, e); }));
                return;
            }

            IsConnected = m_FacebookService.Model.IsConnected;

            ComputeWindowContentStateAndLoginState();

            // On disconnect the preloader is re-armed if the list is empty, and the share text
            // pulse clears the input; retrieval starts only while connected.
            if (!IsConnected)
            {
                initializeEmptyFeedsPreloader();
                ShouldResetShareText = true;
                return;
            }

            StartFacebookFeedsRetreival();
        }

        /// <summary>
        /// Capture is re-enabled on every change, then disabled only when the overlay came to the
        /// foreground over a current game rendered with DirectX13.
        /// </summary>
        private void OverlayService_ForegroundChanged(object sender, IxneVia.BL.Interfaces.EventArgs.ForegroundChangedEventArgs e)
        {
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)(() => { OverlayService_ForegroundChanged(sender, e); }));
                return;
            }

            ScreenCaptureEnabled = true;

            if (e.IsInForeground &&
                LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame() != null &&
                LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame().GameRenderers == eGameRenderer.DirectX13)
            {
                ScreenCaptureEnabled = false;
            }
        }

        /// <summary>
        /// Coming online restarts retrieval, which StartFacebookFeedsRetreival still gates on
        /// IsConnected; going offline marks retrieval Failed. The final recompute then shows Error
        /// while offline.
        /// </summary>
        private void InternetConnectionManager_InternetConnectionChanged(object sender, InternetConnectionChangedEventArgs e)
        {
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)(() => { InternetConnectionManager_InternetConnectionChanged(sender, e); }));
                return;
            }

            if (e.ConnectedToTheInternet == true)
            {
                StartFacebookFeedsRetreival();
            }

            if (e.ConnectedToTheInternet == false)
            {
                FeedsRetreivalStatus = eFeedsRetreivalStatus.Failed;
            }

            ComputeWindowContentStateAndLoginState();
        }

        /// <summary>
        /// Only ImageSource and CaptureState changes copy the capture object into the bound
        /// ScreenCapture property; other property names are ignored.
        /// </summary>
        private void m_ScreenCapture_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)(() => { m_ScreenCapture_PropertyChanged(sender, e); }));
                return;
            }

            switch (e.PropertyName)
            {
                case "ImageSource":
                case "CaptureState":
                    {
                        ScreenCapture = m_ScreenCapture;
                        break;
                    }
            }
        }

        /// <summary>
        /// Each capture makes a new object with its own handler, and m_ScreenCapture stays set
        /// until replaced or cancelled.
        /// </summary>
        public void CaptureGameScreen()
        {
            // Clears any status left over from an earlier upload before the new capture begins.
            UploadingPictureStatus = eUploadingPictureStatus.None;

            m_ScreenCapture = new IxneVia.Client.BL.ObjectModel.ScreenCapture();
            // Attached before CaptureState is set, so a change notification raised by that
            // assignment already reaches m_ScreenCapture_PropertyChanged.
            m_ScreenCapture.PropertyChanged += new PropertyChangedEventHandler(m_ScreenCapture_PropertyChanged);

            m_ScreenCapture.CaptureState = eCaptureState.CapturingOriginalOverlay;

            m_ScreenCapture.CaptureSnapShotFromOverlay();
        }

        /// <summary>
        /// Drops the pending capture from both the view and the field, so the next share posts text
        /// only.
        /// </summary>
        public void cancelCapturePicture()
        {
            ScreenCapture = null;
            m_ScreenCapture = null;
        }

        #region Externally accessed properties

        public IxneVia.BL.Interfaces.ObjectModel.ICSAccount LoggedInUser
        {
            get
            {
                return m_FacebookService.Model.LoggedInUser;
            }
        }

        #endregion

        #region Command functionality

        private void setCommandShareButtonClicked()
        {
            // Share can run only while IsConnected is true.
            this.CommandShareButtonClicked = new RelayCommand(param => this.shareToFacebook(), param => this.IsConnected);
        }

        private void setCommandOlderPostsButtonClicked()
        {
            this.CommandOlderPostsButtonClicked = new RelayCommand(param => this.GetOlderPosts(), param => this.IsConnected == true);
        }

        private void setCommandConnectButtonClicked()
        {
            // CommandConnectButtonClickedCanExecute always returns true, so this command can
            // always execute.
            this.CommandButtonLeftClicked = new RelayCommand(param => this.RegisterFacebookAccount(), param => CommandConnectButtonClickedCanExecute == true);            
        }

        private bool CommandConnectButtonClickedCanExecute
        {
            get
            {
                return true;
            }
        }
        #endregion Command functionality

        #region Methods

        /// <summary>
        /// Registration runs only while disconnected; connecting and starting retrieval run in both
        /// cases.
        /// </summary>
        internal void RegisterFacebookAccount()
        {
            if (!IsConnected)
            {
                m_FacebookService.RegisterFacebookAccountWithIxnevia();
            }

            ConnectAndStartFeedsRetreival();
        }

        /// <summary>
        /// With no capture, a status update is posted only when the service and a logged-in user
        /// exist and ShareString is non-empty; otherwise nothing is sent. With a capture, its JPEG
        /// data is uploaded asynchronously together with ShareString. In every case the share text
        /// reset pulse fires afterwards.
        /// </summary>
        internal void shareToFacebook()
        {
            if (m_ScreenCapture == null)
            {
                if (m_FacebookService != null &&
                    m_FacebookService.Model.LoggedInUser != null &&
                    !string.IsNullOrEmpty(ShareString))
                {
                    m_FacebookService.PostStatusUpdate(ShareString);
                }
            }
            else
            {
                UploadingPictureStatus = eUploadingPictureStatus.Uploading;

                // Each upload adds one handler, and that handler detaches itself when the upload
                // completes.
                m_FacebookService.ImageUploadComplete += new EventHandler(m_FacebookService_ImageUploadComplete);
                m_FacebookService.UploadPictureAsync("Ixnevia", ShareString, m_ScreenCapture.JpegRawData);
            }

            ShouldResetShareText = true;
        }

        /// <summary>
        /// On the UI thread, resets the upload status, detaches from the completion event and
        /// clears the capture, so later shares post text.
        /// </summary>
        private void m_FacebookService_ImageUploadComplete(object sender, EventArgs e)
        {
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)(() => { m_FacebookService_ImageUploadComplete(sender, e); }));
                return;
            }

            UploadingPictureStatus = eUploadingPictureStatus.None;

            m_FacebookService.ImageUploadComplete -= new EventHandler(m_FacebookService_ImageUploadComplete);

            // Clears both the bound ScreenCapture and m_ScreenCapture.
            cancelCapturePicture();
        }

        /// <summary>
        /// IsConnected is the view model's property, and only the connection handler updates it, so
        /// right after sign-in it may still hold the previous state.
        /// </summary>
        internal void ConnectAndStartFeedsRetreival()
        {
            ConnectToFacebook();
            if (IsConnected)
            {
                StartFacebookFeedsRetreival();
            }
        }

        internal void ConnectToFacebook()
        {
            // Each call wraps the service's live feed collection in a fresh view sorted by Time
            // descending, so the newest posts come first; the previous view is replaced, not
            // reused.
            this.FacebookFeeds = new ListCollectionView(m_FacebookService.FacebookFeeds);

            SortDescription sort = new SortDescription("Time", ListSortDirection.Descending);
            FacebookFeeds.SortDescriptions.Add(sort);

            // Sign-in goes through the account service registered under the FacebookService type
            // name.
            LoginSession.Instance.AccountServiceManager.Services[typeof(FacebookService).Name].SignIn();
        }

        /// <summary>
        /// Start and stop both do nothing unless connected and the service exists.
        /// </summary>
        internal void StartFacebookFeedsRetreival()
        {
            if (IsConnected && m_FacebookService != null)
            {
                m_FacebookService.StartFacebookFeedsRetrieval();
            }
        }

        internal void StopFacebookFeedsRereival()
        {
            if (IsConnected && m_FacebookService != null)
            {
                m_FacebookService.StopFacebookFeedsRetrieval();
            }
        }

        /// <summary>
        /// Copies the service's status into FeedsRetreivalStatus. Any status other than
        /// RetreivingFacebookFeeds ends the preloader, so the state moves to Main with FeedsList
        /// even when no posts arrived. After GetOlderPosts, IsRetrievingOldFeeds follows the
        /// status: true while retrieving, then false together with the trigger flag once retrieval
        /// stops.
        /// </summary>
        private void m_FacebookService_FacebookFeedsRetreivalStatusChanged(object sender, EventArgs e)
        {
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)(() => { m_FacebookService_FacebookFeedsRetreivalStatusChanged(sender, e); }));
                return;
            }

            FeedsRetreivalStatus = m_FacebookService.IsRetreivingFeeds;

            if (m_ShowEmptyFeedsListPreloader && FeedsRetreivalStatus != eFeedsRetreivalStatus.RetreivingFacebookFeeds)
            {
                stopEmptyFeedsPreloader();
            }

            if (m_IsRetrievingOldFeedsTriggered)
            {
                if (FeedsRetreivalStatus == eFeedsRetreivalStatus.RetreivingFacebookFeeds)
                {
                    IsRetrievingOldFeeds = true;
                }
                else
                {
                    m_IsRetrievingOldFeedsTriggered = false;
                    IsRetrievingOldFeeds = false;
                }
            }

            ComputeWindowContentStateAndLoginState();
        }

        /// <summary>
        /// The flag is set before the request so that the status changes it causes are treated as
        /// loading older posts.
        /// </summary>
        public void GetOlderPosts()
        {
            m_IsRetrievingOldFeedsTriggered = true;
            m_FacebookService.RetreiveOlderPosts();
        }

        #endregion Methods

        #region Localization
        /// <summary>
        /// In the designer the session is not read, and a fixed name is returned.
        /// </summary>
        public string ClientNameDefinitizedInMiddleOfSentence
        {
            get
            {
                if (!UIHelper.IsInDesignTime)
                {
                    return LoginSession.Instance.SettingsManager.ClientNameDefinitizedInMiddleOfSentence;
                }
                return "Ixnevia";
            }
        }

        /// <summary>
        /// Header text comes from the localized social resources.
        /// </summary>
        public string LoginStateMessageHeader
        {
            get
            {
                return ResourcesSocial.WindowFacebook_LoginState_Header;
            }
        }

        #endregion
    }
}
