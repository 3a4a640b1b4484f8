namespace IxneVia.Client.Core.ViewModels
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    using System.Collections.Generic;
    using System.Collections;
    using System.Globalization;
    using System.Resources;
    using System.Linq;

    using IxneVia.Client.BL;
    using IxneVia.Client.BL.BaseAdapters;
    using IxneVia.Client.BL.Managers;
    using IxneVia.Client.BL.Utils;
    using IxneVia.Client.BL.OverlayAdapters;

    using IxneVia.Client.Core.Commands;
    using IxneVia.Client.Core.Utils;          
    using IxneVia.Client.Core.Windows;
    using IxneVia.Client.Core.Locales;
    using IxneVia.Client.CommonUtils.SharedFramework;
    using IxneVia.BL.Interfaces.Enums;
    using IxneVia.BL.Interfaces.Games;

    /// <summary>
    /// Window checkins view model.
    /// </summary>
    public class WindowCheckInsViewModel : BaseWindowViewModel
    {
        #region members
        /// <summary>
        /// The type property used in the dependency properties.
        /// </summary>
        private static Type s_thisType = typeof(WindowCheckInsViewModel);

        /// <summary>
        /// The current emblem to show.
        /// </summary>
        public static readonly DependencyProperty CurrentEmblemProperty
            = DependencyProperty.Register(
            "CurrentEmblem",
            typeof(string),
            s_thisType);

        /// <summary>
        /// The amount of checkins dependency property (backing field).
        /// </summary>
        public static readonly DependencyProperty CheckInsCountProperty
            = DependencyProperty.Register(
            "CheckInsCount",
            typeof(int),
            s_thisType);

        /// <summary>
        /// Indicates if the amount checkins are ready for binding.
        /// </summary>
        public static readonly DependencyProperty CheckInsCountReadyProperty
            = DependencyProperty.Register(
            "CheckInsCountReady",
            typeof(bool),
            s_thisType);

        /// <summary>
        /// Currently played game.
        /// </summary>
        public static readonly DependencyProperty CurrentlyPlayedGameProperty
            = DependencyProperty.Register(
            "CurrentlyPlayedGame",
            typeof(GameInfo),
            s_thisType);

        /// <summary>
        /// Indicates which blocks should be visible.
        /// </summary>
        public static readonly DependencyProperty WindowCheckInsStateProperty
            = DependencyProperty.Register(
            "WindowCheckInsState",
            typeof(eWindowCheckInsState),
            s_thisType,
            new PropertyMetadata(windowCheckInsStatePropertyChanged));

        /// <summary>
        /// Change emblem button command
        /// </summary>
        public static readonly DependencyProperty CommandChangeEmblemButtonClickedProperty
            = DependencyProperty.Register(
                "CommandChangeEmblemButtonClicked",
                typeof(ICommand),
                s_thisType);

        /// <summary>
        /// Holds the checkin button command.
        /// </summary>
        public static readonly DependencyProperty CommandCheckinButtonClickedProperty
            = DependencyProperty.Register(
                "CommandCheckinButtonClicked",
                typeof(ICommand),
                s_thisType);

        /// <summary>
        /// Timer value to which the window is closed.
        /// </summary>
        public static readonly DependencyProperty SecondsForClosingWindowProperty
            = DependencyProperty.Register(
                "SecondsForClosingWindow",
                typeof(int),
                s_thisType);
        #region checkin checkboxes

        /// <summary>
        /// A property of the facebook checkin type indicating if this should be shared or not
        /// this seems to be the best way of expressing the sharing authentication i.e if there isnt any the true or false is tested
        /// if there is the facebook authentication is run.
        /// </summary>
        public static readonly DependencyProperty CheckinFacebookProperty
            = DependencyProperty.Register(
            "CheckinFacebook",
            typeof(bool),
            s_thisType,
            new PropertyMetadata(checkinFacebookPropertyChanged));

        /// <summary>
        /// A property of the twitter checkin type indicating if this should be shared or not
        /// this seems to be the best way of expressing the sharing authentication i.e if there isnt any the true or false is tested
        /// if there is the twitter authentication is run.
        /// </summary>
        public static readonly DependencyProperty CheckinTwitterProperty
            = DependencyProperty.Register(
            "CheckinTwitter",
            typeof(bool),
            s_thisType,
            new PropertyMetadata(checkinTwitterPropertyChanged));
        #endregion
        #endregion

        #region members
        /// <summary>
        /// Closing timer.
        /// </summary>
        private DispatcherTimer m_ClosingTimer;

        /// <summary>
        /// Holds emblem list.
        /// </summary>
        private IList<string> m_Emblems;

        /// <summary>
        /// Holds game emblem list.
        /// </summary>
        private Dictionary<GameInfo, IList<string>> m_GameEmblems;

        #endregion

        #region default dependency properties function

        /// <summary>
        /// the windowCheckInsState property changed callback function.
        /// </summary>
        /// <param name="i_DepedencyObject">Represents to the DependencyObject that called the event</param>
        /// <param name="i_DependencyPropertyChange">Represents to the DependencyPropertyChangedEventArgs</param>
        private static void windowCheckInsStatePropertyChanged(DependencyObject i_DepedencyObject, DependencyPropertyChangedEventArgs i_DependencyPropertyChange)
        {
        }

        /// <summary>
        /// checkin change callback function.
        /// </summary>
        /// <param name="i_DepedencyObject">Represents to the DependencyObject that called the event</param>
        /// <param name="i_DependencyPropertyChange">Represents to the DependencyPropertyChangedEventArgs</param>
        private static void checkinFacebookPropertyChanged(DependencyObject i_DepedencyObject, DependencyPropertyChangedEventArgs i_DependencyPropertyChange)
        {
            // The change callbacks pass through to instance methods that decide whether the tick
            // can stay.
            var model = i_DepedencyObject as WindowCheckInsViewModel;
            model.tickCheckinFacebook((bool)i_DependencyPropertyChange.NewValue);
        }

        /// <summary>
        /// checkin change callback function.
        /// </summary>
        /// <param name="i_DepedencyObject">Represents to the DependencyObject that called the event</param>
        /// <param name="i_DependencyPropertyChange">Represents to the DependencyPropertyChangedEventArgs</param>
        private static void checkinTwitterPropertyChanged(DependencyObject i_DepedencyObject, DependencyPropertyChangedEventArgs i_DependencyPropertyChange)
        {
            var model = i_DepedencyObject as WindowCheckInsViewModel;
            model.tickCheckinTwitter((bool)i_DependencyPropertyChange.NewValue);
        }

        #endregion
        #region Get /Sets
        /// <summary>
        /// Gets or sets CurrentEmblem.
        /// </summary>
        public string CurrentEmblem
        {
            get
            {
                return (string)GetValue(CurrentEmblemProperty);
            }

            set
            {
                SetValue(CurrentEmblemProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the amount of checkins.
        /// </summary>
        public int CheckInsCount
        {
            get
            {
                return (int)GetValue(CheckInsCountProperty);
            }

            set
            {
                SetValue(CheckInsCountProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if the chekin count is ready for binding.
        /// </summary>
        public bool CheckInsCountReady
        {
            get
            {
                return (bool)GetValue(CheckInsCountReadyProperty);
            }

            set
            {
                SetValue(CheckInsCountReadyProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets currently played game info object.
        /// </summary>
        public GameInfo CurrentlyPlayedGame
        {
            get
            {
                return (GameInfo)GetValue(CurrentlyPlayedGameProperty);
            }

            set
            {
                SetValue(CurrentlyPlayedGameProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the windowCheckInsState enum.
        /// </summary>
        public eWindowCheckInsState WindowCheckInsState
        {
            get
            {
                return (eWindowCheckInsState)GetValue(WindowCheckInsStateProperty);
            }

            set
            {
                SetValue(WindowCheckInsStateProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets command for the Change emblem button.
        /// </summary>
        public ICommand CommandChangeEmblemButtonClicked 
        {
            get
            {
                return (ICommand)GetValue(CommandChangeEmblemButtonClickedProperty);
            }

            set
            {
                SetValue(CommandChangeEmblemButtonClickedProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets command for the checkin button.
        /// </summary>
        public ICommand CommandCheckinButtonClicked
        {
            get
            {
                return (ICommand)GetValue(CommandCheckinButtonClickedProperty);
            }

            set
            {
                SetValue(CommandCheckinButtonClickedProperty, value);
            }
        }
        
        /// <summary>
        /// Gets or sets amount of seconds for window closing.
        /// </summary>
        public int SecondsForClosingWindow
        {
            get
            {
                return (int)GetValue(SecondsForClosingWindowProperty);
            }

            set
            {
                SetValue(SecondsForClosingWindowProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the facebook checkbox changed.
        /// </summary>
        public bool CheckinFacebook
        {
            get
            {
                return (bool)GetValue(CheckinFacebookProperty);
            }

            set
            {
                SetValue(CheckinFacebookProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the twitter checkbox changed.
        /// </summary>
        public bool CheckinTwitter
        {
            get
            {
                return (bool)GetValue(CheckinTwitterProperty);
            }

            set
            {
                SetValue(CheckinTwitterProperty, value);
            }
        }
        #endregion

        #region constructor
       
        /// <summary>
        /// Initializes a new instance of the <see cref="WindowCheckInsViewModel"/> class. 
        /// ctor.
        /// </summary>
        public WindowCheckInsViewModel()
            : base("WindowCheckIns")
        {
            if (!IxneVia.Client.Core.Utils.UIHelper.IsInDesignTime)
            {
                CheckInsCountReady = false;
                CommandCheckinButtonClicked = new RelayCommand((obj) => commandCheckinButtonClickedExecuted());
                CommandChangeEmblemButtonClicked = new RelayCommand((obj) => commandChangeEmblemButtonClickedExecuted());

                LoginSession.Instance.FacebookService.Model.ConnectionStatusChanged += FacebookModel_ConnectionStatusChanged;
                // Boxes start ticked for networks that are already connected. The handlers
                // subscribed here tick them again when a connection is made later.
                if (LoginSession.Instance.FacebookService.Model.IsConnected)
                {
                    CheckinFacebook = true;
                }

                LoginSession.Instance.TwitterService.Model.ConnectionStatusChanged += TwitterModel_ConnectionStatusChanged;
                if (LoginSession.Instance.TwitterService.Model.IsConnected)
                {
                    CheckinTwitter = true;
                }

                initEmblems();
            }
        }
        #endregion

        #region initialization

        /// <summary>
        /// initialize the emblems lists.
        /// </summary>
        private void initEmblems()
        {
            int i = 1;
            m_Emblems = new List<string>();
            m_GameEmblems = new Dictionary<GameInfo, IList<string>>();

            //// get all common emblems
            string emblemText;
            // Common emblems are numbered from 1 and read until the first missing key, so a gap in
            // the numbering ends the list there.
            while ((emblemText = ResourcesCommon.ResourceManager.GetString("WindowCheckIn_Emblem_" + i)) != null)
            {
                i++;
                m_Emblems.Add(emblemText);
            }

            //// get all game emblems
            i = 0;

            // get current lang
            ResourceSet resourceSet = ResourcesCommon.ResourceManager.GetResourceSet(CultureManager.SystemUICulture, false, true);

            // if the resource set for the system culture doesn't exist, fall back to english
            if (resourceSet == null)
            {
                resourceSet = ResourcesCommon.ResourceManager.GetResourceSet(CultureInfo.GetCultureInfo("en"), false, true);
            }

            // now if there is a valid resource set the function will add the emblems
            if (resourceSet != null)
            {
                // Only the entries of this one set are scanned. Game emblems are not merged from
                // other cultures.
                foreach (DictionaryEntry entry in resourceSet)
                {
                    // check if the entry is relevant
                    object key = entry.Key;
                    string keyText = key.ToString();
                    if (keyText.StartsWith("WindowCheckIn_GameEmblem_"))
                    {
                        // For example, the key "WindowCheckIn_GameEmblem_42_3" splits into tokens
                        // where index 2 is "42", giving game ID 421 below.
                        string[] tokens = keyText.Split('_');

                        // the third token of the key holds the game class id
                        if (tokens.Length > 2)
                        {
                            string s = tokens[2] + "1";
                            int gameID;
                            // Keys whose third token is not numeric are skipped.
                            if (int.TryParse(s, out gameID))
                            {
                                GameInfo currentGameInfo = LoginSession.Instance.GamesManager.GetGameInfoByID(gameID);
                                string emblem = entry.Value.ToString();
                                // Emblems are grouped per game, so several keys for one game end
                                // up in one list.
                                if (m_GameEmblems.ContainsKey(currentGameInfo))
                                {
                                    IList<string> emblems = m_GameEmblems[currentGameInfo];
                                    emblems.Add(emblem);
                                    m_GameEmblems[currentGameInfo] = emblems;
                                }
                                else
                                {
                                    m_GameEmblems.Add(currentGameInfo, new List<string>() { emblem });
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Initialize the display info, based on the game that is currently played.
        /// </summary>
        private void initializeCurrentlyPlayingGameCheckinsInfo()
        {
            // The count is marked not ready until CheckInsCallBack delivers a value for this game.
            CheckInsCountReady = false;

            // Set the currently played game.
            CurrentlyPlayedGame = LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame(); 
            if (CurrentlyPlayedGame != null)
            {
                int result;
                // IDs ending in "1" are used as they are. Any other ID is replaced by its class ID
                // with "1" appended (class 42 becomes 421), which matches the keys built in
                // initEmblems.
                if (!CurrentlyPlayedGame.ID.ToString().EndsWith("1"))
                {
                    int gameClassID = CurrentlyPlayedGame.GetGameClassId();
                    if (int.TryParse(gameClassID.ToString() + "1", out result))
                    {
                        CurrentlyPlayedGame = LoginSession.Instance.GamesManager.GetGameInfoByID(result);
                    }
                }
                //// update the emblem
                this.setNewRandomEmblem();
            }
        }
        #endregion
        #region event handlers
        /// <summary>
        /// Handle changes on the application.
        /// </summary>
        /// <param name="i_Sender">The sender.</param>
        /// <param name="i_PropertyName">Name of the property.</param>
        private void Model_StateChanged(object i_Sender, eOverlayStateChangedProperty i_PropertyName)
        {
            // Only a State change while the overlay has kept a good frame rate in the foreground
            // refreshes the game info.
            if (eOverlayStateChangedProperty.State.Equals(i_PropertyName) && 
                LoginSession.Instance.OverlayService.Model.HadGoodFrameRateWhileInForeground)
            {
                initializeCurrentlyPlayingGameCheckinsInfo();
            }
        }
        
        /// <summary>
        /// Handler for the CheckIn callback.
        /// </summary>
        /// <param name="i_Game">Game info object.</param>
        /// <param name="i_CheckinCount">Checkin count.</param>
        /// <param name="i_Failed">Indicates of http request has failed.</param>
        private void CheckInsCallBack(GameInfo i_Game, int i_CheckinCount, bool i_Failed)
        {
            // Results for any other game, such as a reply that arrives after the game changed, are
            // ignored.
            if (i_Game.ID == CurrentlyPlayedGame.ID)
            {
                CheckInsCount = i_CheckinCount;
                CheckInsCountReady = true;
            }
        }
        #endregion

        #region checkin functions
        /// <summary>
        /// Checkin to the game.
        /// </summary>
        private void doCheckin()
        {
            LoginSession.Instance.IxneviaTracking.TrackChecking(this.CurrentlyPlayedGame);     

            // The shown count goes up locally at once, without waiting for a server value.
            this.CheckInsCount++;
            if (this.CheckinFacebook && LoginSession.Instance.FacebookService.Model.IsConnected)
            {
                // The "{0}" is left in the text as written and passed unformatted to
                // PostStatusUpdate.
                string message = "{0} just checked-in to " + CurrentlyPlayedGame.GameTitle + "! (via Ixnevia)\n" + 
                    this.CurrentEmblem;
                LoginSession.Instance.FacebookService.PostStatusUpdate(message);
            }

            // Each network is posted to only when its box is ticked and the account is connected
            // at this moment.
            if (this.CheckinTwitter && LoginSession.Instance.TwitterService.Model.IsConnected)
            {
                string message = this.CurrentEmblem + "(via Ixnevia)";

                LoginSession.Instance.TwitterService.PostStatusAsync(message);
            }

            // Switching to CheckinDone makes the next button press restart the countdown instead
            // of checking in again.
            this.WindowCheckInsState = eWindowCheckInsState.CheckinDone;

            RestartTimer();
        }

        /// <summary>
        /// Execute checkin or restart timer depending on current state.
        /// </summary>
        private void commandCheckinButtonClickedExecuted()
        {
            // In any other state the button does nothing.
            switch (this.WindowCheckInsState)
            {
                case eWindowCheckInsState.WantToCheckIn:
                    this.doCheckin();    
                    break;
                case eWindowCheckInsState.CheckinDone:
                    this.RestartTimer();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Set a new emblem.
        /// </summary>
        private void commandChangeEmblemButtonClickedExecuted()
        {
            this.setNewRandomEmblem();
        }    

        /// <summary>
        /// Changes to a new random emblem.
        /// </summary>
        private void setNewRandomEmblem()
        {
            string emblem = string.Empty;
            if (CurrentlyPlayedGame != null)
            {
                // The first common emblem is the fallback, so at least one "WindowCheckIn_Emblem_"
                // resource must exist while a game is set.
                emblem = m_Emblems.ElementAt(0); // initial change
                // A game's own list is used only when it has more than one entry. A single game
                // emblem falls through to the common list.
                if (m_GameEmblems.ContainsKey(CurrentlyPlayedGame) && m_GameEmblems[CurrentlyPlayedGame].Count() > 1)
                {
                    Random number = new Random();
                    // The upper bound of Next is exclusive, so for 3 emblems the index is 0 to 2.
                    var ranIndex = number.Next(
                        0, m_GameEmblems[CurrentlyPlayedGame].Count());
                    emblem = m_GameEmblems[CurrentlyPlayedGame].ElementAt(ranIndex);
                    
                    // A "{0}" in the emblem is replaced with the game title.
                    if (emblem.Contains("{0}") && CurrentlyPlayedGame != null)
                    {
                        emblem = string.Format(emblem, CurrentlyPlayedGame.GameTitle);
                    }
                }
                else
                {
                    if (m_Emblems.Count() > 1)
                    {
                        Random number = new Random();
                        var ranIndex = number.Next(
                            0, m_Emblems.Count());
                        emblem = m_Emblems.ElementAt(ranIndex);
                    }
                    
                    // The same title substitution applies to the common emblems, including the
                    // fallback emblem.
                    if (emblem.Contains("{0}") && CurrentlyPlayedGame != null)
                    {
                        emblem = string.Format(emblem, CurrentlyPlayedGame.GameTitle);
                    }
                }
            }
            
            // Without a current game, the emblem is cleared to an empty string.
            CurrentEmblem = emblem;
        }
        #endregion

        #region main paragraph functions
        /// <summary>
        /// Executed when the connection is changed.
        /// </summary>
        /// <param name="sender">The calling object.</param>
        /// <param name="e">The event arguments.</param>
        private void TwitterModel_ConnectionStatusChanged(object sender, EventArgs e)
        {
            if (LoginSession.Instance.TwitterService.Model.IsConnected)
            {
                this.CheckinTwitter = true;
            }
        }

        /// <summary>
        /// Executed when the connection is changed.
        /// </summary>
        /// <param name="sender">The calling object.</param>
        /// <param name="e">The event arguments.</param>
        private void FacebookModel_ConnectionStatusChanged(object sender, EventArgs e)
        {
            if (LoginSession.Instance.FacebookService.Model.IsConnected)
            {
                this.CheckinFacebook = true;
            }
        }
        
        /// <summary>
        /// Handle the tick button to true or false.
        /// </summary>
        /// <param name="i_Checked">is the checkbox checkd.</param>
        private void tickCheckinFacebook(bool i_Checked)
        {
            if (i_Checked && !LoginSession.Instance.FacebookService.Model.IsConnected)
            {
                // This runs inside the property's own change callback, so the reset is deferred to
                // Input priority. The box is cleared and account linking starts; it is ticked
                // again only by the connection-changed handler.
                this.Dispatcher.BeginInvoke(
                    new Action(
                        delegate
                        { 
                            this.CheckinFacebook = false;
                            LoginSession.Instance.FacebookService.RegisterFacebookAccountWithIxnevia();
                        }),
                    System.Windows.Threading.DispatcherPriority.Input);
            }
            else
            { 
                // This sets the value the property already holds, so the change callback does not
                // fire again.
                this.CheckinFacebook = i_Checked;
            }
        }

        /// <summary>
        /// Handle the tick button to true or false.
        /// </summary>
        /// <param name="i_Checked">is the checkbox checkd.</param>
        private void tickCheckinTwitter(bool i_Checked)
        {
            if (i_Checked && !LoginSession.Instance.TwitterService.Model.IsConnected)
            {
                this.Dispatcher.BeginInvoke(
                    new Action(
                        delegate
                        {
                            this.CheckinTwitter = false;
                            LoginSession.Instance.TwitterService.AuthorizeTwitterAccount();
                        }),
                    System.Windows.Threading.DispatcherPriority.Input);
            }
            else
            {
                this.CheckinTwitter = i_Checked;
            }
        }

        /// <summary>
        /// Stops the closing timer.
        /// timer must be created to call stop, so pay attention.
        /// </summary>
        internal void StopTimer()
        {
            // m_ClosingTimer is created only by RestartTimer, so calling this first throws a
            // NullReferenceException.
            m_ClosingTimer.Stop();
        }

        /// <summary>
        /// Starts window close countdown.
        /// </summary>
        internal void RestartTimer()
        {
            // Each tick subtracts 1, so the window closes about 7 seconds after the last restart.
            // A restart only resets the counter.
            SecondsForClosingWindow = 7;

            // The timer and its Tick handler are created once and reused, so restarting never adds
            // a second handler.
            if (m_ClosingTimer == null)
            {
                m_ClosingTimer = new DispatcherTimer();
                m_ClosingTimer.Interval = TimeSpan.FromSeconds(1);
                m_ClosingTimer.Tick += delegate
                    {
                        SecondsForClosingWindow--;
                        // The timer is stopped before closing so no further ticks decrement past
                        // zero.
                        if (SecondsForClosingWindow <= 0)
                        {
                            m_ClosingTimer.Stop();
                            WindowsManager.Instance.CloseWindow<WindowCheckIns>(true);
                        }
                    };
            }

            m_ClosingTimer.Start();
        }
        #endregion

        /// <summary>
        /// Executed when the window visibility is changed.
        /// </summary>
        /// <param name="i_IsVisible">Flag indicating weather it's visible.</param>
        internal void WindowVisibilityChanged(bool i_IsVisible)
        {
            // Subscribing on show and unsubscribing on hide keeps at most one overlay handler
            // while the window is shown, as long as calls alternate.
            if (i_IsVisible)
            {
                initializeCurrentlyPlayingGameCheckinsInfo();
                // The state is set after the game info, so each showing starts in the check-in
                // step.
                this.WindowCheckInsState = eWindowCheckInsState.WantToCheckIn;
                LoginSession.Instance.OverlayService.Model.StateChanged += Model_StateChanged;
            }
            else
            {
                LoginSession.Instance.OverlayService.Model.StateChanged -= Model_StateChanged;
            }
        }
    }
}
