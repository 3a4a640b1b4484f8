/*
 * Runs one giveaway extension. It opens a window for the giveaway and tracks an Achievement built
 * from the giveaway's rules, saving per-rule progress to the extension storage of ODKv2Manager.
 * DoLaunch opens or reactivates the window and then calls attemptAchievementTracking. That method
 * subscribes to connection changes and, once connected, creates the achievement, loads its rules
 * and stored progress, and starts it. m_Data and ProgressData hold the latest storage snapshot and
 * its typed form, and recollectData rebuilds both from the live rules before each save. When every
 * rule is fulfilled, a notification flag is stored, and a notification is posted if the window is
 * closed.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;

using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Achievements;
using IxneVia.Client.BL.Achievements.Rules;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.Notifications;
using IxneVia.Client.Core.Windows;
using IxneVia.Kernel32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace IxneVia.Client.Core.ODKv2
{
    /// <summary>
    /// A service for holding a giveaway, if this app is a giveaway.
    /// </summary>
    public class ExtensionGiveaway : Extension, IDisposable
    {
        #region Members

        /// <summary>
        /// Shared by all instances; every log line carries the extension UID so instances can be
        /// told apart.
        /// </summary>
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        /// <summary>
        /// Non-null only while the giveaway window exists; m_Window_Closed resets it, and
        /// IsVisible, IsRunning, Show, Hide and Close all depend on it.
        /// </summary>
        private WindowODKGeneric m_Window = null;
        /// <summary>
        /// Created lazily by ensureAchievementReady and nulled by disposeAchievement; a non-null
        /// value stops a second achievement from being built.
        /// </summary>
        private Achievement m_Achievement = null;
        /// <summary>
        /// Holds a JObject right after a storage fetch, but an ExtensionGiveawayProgress after
        /// recollectData, so updateAchievementProgress only parses it in the first case.
        /// </summary>
        private object m_Data = null;

        #endregion Members

        #region Properties

        /// <summary>
        /// Typed progress last rebuilt or loaded; it is null after a disconnect and replaced as a
        /// whole by recollectData.
        /// </summary>
        internal ExtensionGiveawayProgress ProgressData { get; private set; }

        internal Dictionary<string, object> AchievementData { get; set; }

        #endregion Properties

        #region C'Tor

        public ExtensionGiveaway(ExtensionData i_ExtensionData)
            : base(i_ExtensionData)
        {

        }

        #endregion C'Tor

        #region Event Handlers

        /// <summary>
        /// On DISCONNECTED, cached data and the achievement are dropped so that a reconnect
        /// rebuilds them from fresh storage; on CONNECTED, tracking waits for storage to be ready.
        /// Other statuses are ignored.
        /// </summary>
        private void handleStateChanged(eCSConnectionStatus i_ConnectionStatus)
        {
            s_Logger.LogInfo("handleStateChanged - connection status: {0}, UID: {1}", i_ConnectionStatus, ExtensionData.UID);

            if (i_ConnectionStatus == eCSConnectionStatus.DISCONNECTED)
            {
                // Forget all data
                m_Data = null;
                ProgressData = null;

                if (m_Achievement != null)
                {
                    disposeAchievement();
                }
            }
            else if (i_ConnectionStatus == eCSConnectionStatus.CONNECTED)
            {
                // Wait for storages to be updated (we want the GetExtensionStorage)
                LoginSession.Instance.ODKv2Manager.PerformWhenStorageReady(attemptAchievementTracking);
            }
        }

        #endregion Event Handlers

        #region Public Methods

        private void ensureDataLoaded()
        {
            m_Data = LoginSession.Instance.ODKv2Manager.GetExtensionStorage(this.ExtensionData.UID);
            s_Logger.LogInfo("ensureDataLoaded - UID: {0}, m_Data null? {1}", ExtensionData.UID, (m_Data == null));

            EnsureProgressDataLoaded();
        }

        /// <summary>
        /// The order matters: first refetch storage, then let updateAchievementProgress push
        /// per-rule values into the rules, then let recollectData rebuild ProgressData from what
        /// the rules now report.
        /// </summary>
        internal void EnsureProgressDataLoaded()
        {
            s_Logger.LogInfo("EnsureProgressDataLoaded. UID: {0}", ExtensionData.UID);

            m_Data = LoginSession.Instance.ODKv2Manager.GetExtensionStorage(this.ExtensionData.UID);

            updateAchievementProgress();

            // Make sure we have m_ProgressData reflecting the achievement
            recollectData();
        }

        /// <summary>
        /// Wraps the parameter with its caller name so that DoLaunch can tag the window URL and
        /// pass the caller as the window source.
        /// </summary>
        internal void Launch(object i_Parameter, string i_CallerName)
        {
            Launch(new ParameterWithCallerName()
                       {
                           Parameter = i_Parameter,
                           CallerName = i_CallerName
                       });
        }

        /// <summary>
        /// A plain string parameter is also accepted; in that case no URL tagging is done and the
        /// source stays null.
        /// </summary>
        protected override void DoLaunch(object i_Parameter, bool silent = true)
        {
            ParameterWithCallerName parameterWithCallerName = i_Parameter as ParameterWithCallerName;
            bool showWindow;
            string source, param;
            initLaunchParams(i_Parameter, parameterWithCallerName, out showWindow, out source, out param);

            // Reactivating the existing window and clearing showWindow means a repeat launch never
            // creates a second window or appends the query again.
            if (m_Window != null)
            {
                // The window is already open. Just activate it
                CommonWindowsManager.ShowAndActivateWindow(m_Window);
                showWindow = false;
            }

            GiveawaySettings app = (GiveawaySettings)ExtensionData.Data;
            ExtensionWindowData windowData = app.Window.Clone();

            if (showWindow)
            {
                if (parameterWithCallerName != null)
                {
                    // For example, File "page.html" becomes
                    // "page.html?utm_source=X&utm_campaign=Y", while "page.html?a=1" gets
                    // "&utm_source=..." appended instead.
                    string seperator = windowData.File.Contains("?") ? "&" : "?";
                    windowData.File += string.Format("{0}utm_source={1}&utm_campaign={2}", seperator, parameterWithCallerName.CallerName, SettingsBL.StaticGeneral.Partner_ID.Value);
                }

                // The name is keyed by UID, so each giveaway has its own window name.
                string windowName = "Window_Giveaway_" + ExtensionData.UID;
                m_Window = IxneviaWindows.CreateExtensionWindow(this, windowData, windowName, source);
                // Without this handler m_Window would keep pointing at a closed window, and later
                // launches would try to reactivate it instead of opening a new one.
                m_Window.Closed += new System.EventHandler(m_Window_Closed);
                CommonWindowsManager.ShowAndActivateWindow(m_Window);

                // The HwndSource exists only once the window has been shown, so this step must
                // come after ShowAndActivateWindow.
                if (!LoginSession.Instance.OverlayService.Model.InForeground)
                {
                    HwndSource presentationSource = PresentationSource.FromVisual(m_Window) as HwndSource;
                    Kernel32Wrapper.SetForegroundWindow(presentationSource.Handle);
                    Kernel32Wrapper.BringWindowToTop(presentationSource.Handle);
                }
            }

            // Runs even when the window was hidden or already open, so a "StartHidden" launch
            // still starts tracking.
            attemptAchievementTracking();
        }

        /// <summary>
        /// showWindow defaults to true, and only the exact string "StartHidden" turns it off. A
        /// parameter that is not a string becomes null and is ignored, and source is set only when
        /// a caller-name wrapper was passed.
        /// </summary>
        private void initLaunchParams(object i_Parameter, ParameterWithCallerName paramWithCallerName, out bool o_showWindow, out string o_source, out string o_param)
        {
            o_showWindow = true;
            o_source = null;

            if (paramWithCallerName != null)
            {
                o_param = paramWithCallerName.Parameter as string;
                o_source = paramWithCallerName.CallerName;
            }
            else
            {
                o_param = i_Parameter as string;
            }

            if (!string.IsNullOrEmpty(o_param))
            {
                if (o_param == "StartHidden")
                {
                    o_showWindow = false;
                }
            }

            s_Logger.LogInfo("DoLaunch - param: {0}. source: {1}. UID: {2}", o_param, o_source, this.ExtensionData.UID);
        }

        private void m_Window_Closed(object sender, System.EventArgs e)
        {
            // We need to verify that the closing process is actually done. Just assume that since the OMT thread was done, we don't need to do anything
            // asynchronously.
            m_Window = null;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Removing the handler before adding it leaves exactly one subscription however often this
        /// runs, because -= does nothing when the handler is absent. If not connected, tracking is
        /// retried from handleStateChanged on CONNECTED.
        /// </summary>
        private void attemptAchievementTracking()
        {
            eCSConnectionStatus connectionStatus = LoginSession.Instance.LoginService.ConnectionStatus;
            s_Logger.LogInfo("attemptAchievementTracking - connection status: {0}. UID: {1}", connectionStatus, ExtensionData.UID);
            LoginSession.Instance.LoginService.ConnectionStatusChanged -= handleStateChanged;
            LoginSession.Instance.LoginService.ConnectionStatusChanged += handleStateChanged;

            if (connectionStatus != eCSConnectionStatus.CONNECTED)
            {
                // We can't really start tracking this stuff now.
                // We will try again when the connection will be active
                return;
            }

            ensureAchievementReady();
        }

        /// <summary>
        /// Rules must be deserialized into the achievement before progress is loaded, because
        /// updateAchievementProgress finds each rule by name through GetRule.
        /// </summary>
        private void updateAchievementData()
        {
            s_Logger.LogInfo("updateAchievementData. UID: {0}", ExtensionData.UID);

            GiveawaySettings giveawaySettings = (GiveawaySettings)ExtensionData.Data;
            AchievementsManager.DeserializeAchievementRules(m_Achievement, giveawaySettings.Rules);
            EnsureProgressDataLoaded();
        }

        /// <summary>
        /// When called from within ensureAchievementReady, m_Achievement is already set, so the
        /// nested ensureAchievementReady returns at once and no recursion occurs.
        /// </summary>
        private void updateAchievementProgress()
        {
            s_Logger.LogInfo("updateAchievementProgress. UID: {0}", ExtensionData.UID);

            // Had one crash here. Added this "extra insurance".
            ensureAchievementReady();

            GiveawaySettings giveaway = (GiveawaySettings)ExtensionData.Data;
            JObject storageData = m_Data as JObject;

            s_Logger.LogInfo("updateAchievementProgress - m_Data (as JObject) null? {0}. UID: {1}", (storageData == null), ExtensionData.UID);

            // If m_Data is null or already an ExtensionGiveawayProgress, ProgressData is left as
            // it was and no rule receives stored data.
            if (storageData != null)
            {
                JsonReader reader = new JTokenReader(storageData);
                JsonSerializer serializer = new JsonSerializer();

                ProgressData = serializer.Deserialize<ExtensionGiveawayProgress>(reader);

                s_Logger.LogInfo("updateAchievementProgress - progress data available? {0}. UID: {1}", (ProgressData.Progress != null), ExtensionData.UID);

                if (ProgressData.Progress != null)
                {
                    object ruleProgress;
                    AchievementRuleBase rule;

                    // Iterates the configured rule names rather than the stored keys, so stored
                    // entries for rules that are no longer configured are ignored. A missing key
                    // leaves ruleProgress null, and that null is passed to LoadData.
                    foreach (string ruleName in giveaway.Rules.Keys)
                    {
                        // So, the dictionary is unconditional
                        ProgressData.Progress.TryGetValue(ruleName, out ruleProgress);

                        // But the instances are not. Namely: we might be informed that the achievement might
                        // have a rule for whatever reason, we don't - and we won't be able to get it.
                        // Bottom line: verify we got the rule ASAP
                        rule = m_Achievement.GetRule(ruleName);

                        if (rule != null)
                        {
                            rule.LoadData(ruleProgress);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the achievement from the current settings so that changed rules take effect. If
        /// the expiration date is strictly before server time, only the window is closed; the new
        /// achievement remains.
        /// </summary>
        internal void Reinit()
        {
            disposeAchievement();
            ensureAchievementReady();
            if (((GiveawaySettings)ExtensionData.Data).Meta.ExpirationDate < LoginSession.Instance.IxneviaService.ServerNowDateTime)
            {
                Close();
            }
        }

        /// <summary>
        /// Returns true only when a new achievement was created. Rules and progress load first,
        /// then the handlers are attached, and Init starts tracking last.
        /// </summary>
        private bool ensureAchievementReady()
        {
            s_Logger.LogInfo("ensureAchievementReady. m_Achievement is null? {0}. UID: {1}", m_Achievement == null, ExtensionData.UID);

            if (m_Achievement != null)
            {
                return false;
            }

            s_Logger.LogInfo("creating achievement for giveaway {0}", ExtensionData.UID);

            m_Achievement = new Achievement(ExtensionData.UID);
            updateAchievementData();

            m_Achievement.SaveToServerRequested += m_Achievement_SaveToServerRequested;
            m_Achievement.RuleFulfilled += m_Achievement_RuleFulfilled;

            // Start tracking
            m_Achievement.Init();

            return true;
        }

        /// <summary>
        /// Detaches both handlers before Dispose so that the old achievement cannot call back into
        /// this instance. It does nothing when no achievement exists.
        /// </summary>
        private void disposeAchievement()
        {
            if(m_Achievement != null)
            {
                m_Achievement.SaveToServerRequested -= m_Achievement_SaveToServerRequested;
                m_Achievement.RuleFulfilled -= m_Achievement_RuleFulfilled;

                m_Achievement.Dispose();
                m_Achievement = null;
            }
        }

        /// <summary>
        /// Passes a null callback, so the outcome of the save is not observed.
        /// </summary>
        void m_Achievement_SaveToServerRequested(object sender, System.EventArgs e)
        {
            // Collect the most updated data
            recollectData();

            // Save to ODKv2 service. For now, just ignore if success or fail.
            LoginSession.Instance.ODKv2Manager.SetExtensionStorage(ExtensionData.UID, ProgressData, true, null);
        }

        /// <summary>
        /// Done is true only if every rule in the dictionary is fulfilled. For example, with A
        /// fulfilled and B not, Done is false, and an empty dictionary gives true.
        /// NotificationDisplayed is carried over so a stored notification is not repeated.
        /// </summary>
        void recollectData()
        {
            s_Logger.LogInfo("recollectData - m_Achievement is null? {0}. UID: {1}", m_Achievement == null, ExtensionData.UID);

            if (m_Achievement == null)
            {
                return;
            }

            // If needed, we'll create a new progress data. Note that we should update
            // the *old* progress data's Progress member if possible
            ExtensionGiveawayProgress newProgress = new ExtensionGiveawayProgress();
            Dictionary<string, object> ruleProgress = new Dictionary<string, object>();

            bool done = true;
            Dictionary<string, AchievementRuleBase> rulesDictionary = m_Achievement.GetRulesDictionary();
            s_Logger.LogInfo("recollectData - getting progress data from {0} rules. UID: {1}", rulesDictionary.Count, ExtensionData.UID);
            object data;

            // Note that this iteration goes only over rules that are not in the Pending stage.
            foreach (var rulePair in rulesDictionary)
            {
                data = rulePair.Value.GetData();
                ruleProgress[rulePair.Key] = data;

                if (!rulePair.Value.IsFulfilled)
                {
                    done = false;
                }
            }

            if (this.ProgressData != null)
            {
                s_Logger.LogInfo("recollectData - current progress data is not null. taking current NotificationDisplayed ({0}) data to new progress data. UID: {1}", this.ProgressData.NotificationDisplayed, ExtensionData.UID);

                newProgress.NotificationDisplayed = this.ProgressData.NotificationDisplayed;
            }

            newProgress.Progress = ruleProgress;
            newProgress.Done = done;

            // From here on m_Data is the typed object rather than a JObject, until the next
            // storage fetch replaces it.
            m_Data = newProgress;
            ProgressData = newProgress;
        }

        /// <summary>
        /// Several rules can fire in turn; each event rechecks every rule, so only the event that
        /// finds all rules fulfilled reaches showNotification.
        /// </summary>
        void m_Achievement_RuleFulfilled(object sender, AchievementRuleEventArgs e)
        {

            s_Logger.LogInfo("a rule fulfilled. testing all rules.");
            // The events may be triggered simultaneously
            AchievementRuleBase[] rules = m_Achievement.GetRules();

            // Iterate over all the rules - might be this one has been fulfilled, but there's still one that is not,
            // so we should keep waiting
            foreach (AchievementRuleBase rule in rules)
            {
                if (!rule.IsFulfilled)
                {
                    return;
                }
            }

            // OK. We fullfilled all rules
            showNotification();
        }

        /// <summary>
        /// If this is reached again, the NotificationDisplayed flag stops a second store.
        /// </summary>
        private void showNotification()
        {
            s_Logger.LogInfo("showing notification. UID: {0}", ExtensionData.UID);

            if (ProgressData == null)
            {
                // Apparently this will not happen...
                recollectData();
            }

            if (ProgressData == null)
            {
                // Well... it will happen. Sadly.
                ProgressData = new ExtensionGiveawayProgress();
            }

            if (!ProgressData.NotificationDisplayed)
            {
                // The flag is set before storing, so a later call skips the store even while the
                // first save is still pending.
                ProgressData.NotificationDisplayed = true;

                Action<bool> handler = handleExtensionDataStored;
                // Uses <=, so a giveaway is treated as expired from exactly its expiration time,
                // while Reinit uses <. The flag is still stored, but with no callback, so no
                // notification is posted.
                if (((GiveawaySettings)ExtensionData.Data).Meta.ExpirationDate <= LoginSession.Instance.IxneviaService.ServerNowDateTime)
                {
                    s_Logger.LogInfo("giveaway expired. UID: " + this.ExtensionData.UID);
                     handler = null;
                }
                LoginSession.Instance.ODKv2Manager.SetExtensionStorage(ExtensionData.UID, ProgressData, true, handler);
            }
        }

        /// <summary>
        /// Posts a notification only after a successful store, and only when no giveaway window is
        /// open.
        /// </summary>
        private void handleExtensionDataStored(bool i_Success)
        {
            if (!i_Success)
            {
                return;
            }


            if (m_Window == null)
            {
                AppCenter.Instance.NotificationsManager.PostNotification(new GiveawayNotification(this));
            }
        }

        #endregion Private Methods

        #region Overrides

        /// <summary>
        /// Also true while tracking with no window, so a hidden giveaway still counts as running.
        /// </summary>
        public override bool IsRunning
        {
            get
            {
                return m_Window != null || m_Achievement != null;
            }
        }

        internal override bool IsVisible
        {
            get
            {
                return m_Window != null ? true : false;
            }
        }

        internal override void Show()
        {
            if (m_Window != null)
            {
                m_Window.FadedShow();
            }
        }

        internal override void Hide()
        {
            if (m_Window != null)
            {
                m_Window.FadedHide();
            }
        }

        /// <summary>
        /// Closes only the window; the achievement keeps tracking, and m_Window is cleared by the
        /// Closed handler.
        /// </summary>
        public override void Close()
        {
            if (m_Window != null)
            {
                m_Window.Close();
            }
        }

        /// <summary>
        /// Stops listening to connection changes and disposes the achievement with its handlers.
        /// </summary>
        public override void Dispose()
        {
            LoginSession.Instance.LoginService.ConnectionStatusChanged -= handleStateChanged;
            // The window is not closed here; only tracking and the connection subscription stop.
            disposeAchievement();
        }

        #endregion
    }

    /// <summary>
    /// Carries a launch parameter together with the caller's name; CallerName becomes utm_source
    /// and the window source in DoLaunch.
    /// </summary>
    public class ParameterWithCallerName
    {
        public string CallerName
        {
            get;
            set;
        }

        public object Parameter
        {
            get;
            set;
        }
    }

    /// <summary>
    /// The payload saved to extension storage and read back by updateAchievementProgress. Progress
    /// maps rule names to their GetData values, and Done records whether all rules were fulfilled
    /// at the last rebuild.
    /// </summary>
    internal class ExtensionGiveawayProgress
    {
        public bool Done { get; set; }
        public Dictionary<string, object> Progress { get; set; }
        public bool NotificationDisplayed { get; set; }
    }
}
