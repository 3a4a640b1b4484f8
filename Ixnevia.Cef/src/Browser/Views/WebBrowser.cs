/*
 * Wraps one CEF browser instance behind the IWebBrowser interface and connects it to a WPF or
 * WinForms control that supplies the dispatcher, the screen geometry and, for off-screen
 * rendering, the paint surface. The view is built with a control, then Init (or SetAsPopup for
 * browsers CEF itself opened) asks CEF for a browser on its UI thread. HandleAfterCreated stores
 * it and posts the rest of the setup to the control's dispatcher. CEF callbacks come in through
 * the internal Notify/On/Handle methods and are raised as events, mostly marshalled to that
 * dispatcher. Process messages sent before the browser exists wait in a queue that is flushed once
 * creation or a load finishes. A single _sync lock guards creation, navigation, sending and
 * teardown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Security.AccessControl;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;

using Ixnevia.Cef.Browser.Views.Controls.Forms;

using IxneVia.BL.Interfaces.Web;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Features;
using IxneVia.Client.CommonUtils.Logging;

using Ixnevia.Extensions;

using Xilium.CefGlue;

namespace Ixnevia.Cef.Browser.Views {
    /// <summary>
    /// Lifecycle runs construction, then Init or SetAsPopup, then HandleAfterCreated and
    /// HandleAfterCreatedMT, then Dispose; most members return a neutral value while no CefBrowser
    /// is attached.
    /// </summary>
    public class WebBrowser : IWebBrowser, IDisposable {
        /// <summary>
        /// Frame id that TrySendMessage treats as the main frame; SendProcessMessage uses it as the
        /// default target.
        /// </summary>
        public const string kMainFrameId = "";

        /// <summary>
        /// Schemes passed to the host when muting with exclusions, so pages under these schemes
        /// keep their audio while the rest of the view is muted.
        /// </summary>
        private static readonly string[] kExcludedMuteSchemes = new[]
        {
            "ixnevia-extension",
            "ixnevia-store",
            "ixnevia",
            "ixnevia-media"
        };

        private static ILogger s_Logger = LogHelper.GetLogger();
        /// <summary>
        /// Popups report content sizes to ContentSizeChanged only when both sides reach this
        /// minimum and after clamping to the maximum below.
        /// </summary>
        private static System.Drawing.Size kPopupMinSize = new System.Drawing.Size(100, 100);
        private static System.Drawing.Size kPopupMaxSize = new System.Drawing.Size(500, 1000);

        /// <summary>
        /// Captured from the control in InitControl and cleared in Dispose; most events are posted
        /// through it, so after Dispose the marshalled events are skipped.
        /// </summary>
        private Dispatcher _dispatcer;
        private bool _isOSR;
        private CefBrowser _browser;
        private CefBrowserHost _browserHost;
        private double _zoomLevel;
        private bool _muted;
        /// <summary>
        /// Set once by InitControl and nulled in Dispose; several internal callbacks dereference it
        /// directly and so rely on being called before teardown.
        /// </summary>
        protected internal IWebBrowserControl _control;
        /// <summary>
        /// Holds the id of the attached browser; Identifier reports -1 whenever _browser is null,
        /// even if this field still holds an old value.
        /// </summary>
        private int _browserIdentifier = -1;
        /// <summary>
        /// Last hidden state passed to WasHidden after combining it with BackgroundOptimization;
        /// starts true, so a view counts as hidden until told otherwise.
        /// </summary>
        private bool _wasHidden = true;
        /// <summary>
        /// When false, WasHidden tells the host the view is hidden regardless of the requested
        /// state.
        /// </summary>
        private bool _isVisibileToUser = true;
        /// <summary>
        /// Chosen in Init from the start URL scheme or a set Extension; it only turns on extra info
        /// logging for creation, loading and disposal.
        /// </summary>
        private bool _isIxneviaExtension = false;
        /// <summary>
        /// Set by OnCefDoClose; Dispose then skips CloseBrowser because CEF is already closing the
        /// browser itself.
        /// </summary>
        private bool _closedByCef = false;
        /// <summary>
        /// True from the start of Init or SetAsPopup; after the asynchronous creation attempt it
        /// reflects whether a browser was actually attached, and Dispose resets it. TrySendMessage
        /// queues messages while it is false.
        /// </summary>
        protected bool _created;

        public bool DisableWebSecurity { get; set; }
        public bool EnableTopSiteIsolationConsoleMessages { get; set; }
        public bool AllowLocalFileAccess { get; set; }
        public bool IsBackgroundPage { get; set; }
        public bool DisableGPUComposition { get; set; }
        public bool IsPopUp { get; private set; }

        public bool Created { get { return _created; } }

        public bool DidStartLoading { get; private set; }
        public IWebBrowserControl Control
        {
            get
            {
                return _control;
            }
        }

        public int Identifier
        {
            get
            {
                // Returns -1 until HandleAfterCreated attaches a browser and again after Dispose
                // releases it.
                return _browser == null ? -1 : _browserIdentifier;
            }
        }

        public Dispatcher Dispatcher
        {
            get
            {
                return _dispatcer;
            }
        }

        /// <summary>
        /// Set by the view that makes the browser, before Init (a view in another part too).
        /// </summary>
        public CefClient Client
        {
            get; set;
        }

        public bool IsDisposed
        {
            get; private set;
        }

        public bool IsTerminated
        {
            get; private set;
        }
     

        public string StartUrl
        {
            get; set;
        }

        public string CurrentUrl
        {
            get; private set;
        }

        public string HostCurrentUrl { get; private set; }
    
        public bool BlockPopups
        {
            get; set;
        }

        public bool CreatedByCef { get; set; }

        public bool IsDevToolsView { get; set; }
     

        public bool IsExtensionMainView { get; set; }

    
        public bool BlockTopWindowNavigation
        {
            get; set;
        }

        public bool OpenDevTools
        {
            get; set;
        }

        public bool IsIxneviaWebBrowser
        {
            get; set;
        }

        public bool ShouldUse60Fps
        {
            get; set;
        }

        /// <summary>
        /// Prefers the live main-frame URL, falls back to CurrentUrl while the frame has no URL yet
        /// (for example right after creation), and returns an empty string with no browser or on an
        /// error.
        /// </summary>
        public string MainFrameUrl
        {
            get
            {
                try
                {

                    if (_browser == null)
                    {
                        return string.Empty;
                    }

                    // The frame object is disposed after use, so each read fetches a fresh main
                    // frame from CEF.
                    using (var mainFrame = _browser?.GetMainFrame())
                    {
                        if (mainFrame == null || string.IsNullOrEmpty(mainFrame.Url))
                        {
                            return CurrentUrl;
                        }
                        return mainFrame.Url;
                    }
                }
                catch (Exception ex)
                {
                    s_Logger.LogErrorEx("MainFrameUrl error " + StartUrl, ex);
                }
                return string.Empty;
            }
        }

        public bool BackgroundOptimization
        {
            get; set;
        }

        public string WindowName { get; set; }

        /// <summary>
        /// Reads the live CEF state; false whenever no browser is attached.
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return _browser?.IsLoading == true;
            }
        }

        public bool DisableDevTools
        {
            get; set;
        }

        public bool IsAccelerateOSRView { get; private set; }

        public List<string> ExcludedApis
        {
            get;
            set;
        }

        public object Extension { get; set; }

        public event EventHandler BrowserViewCreated;
        public event EventHandler<NewLoadingEventArgs> BeginLoading;
        public event EventHandler<NewLoadingEventArgs> FinishLoading;
        public event EventHandler<NewLoadingEventArgs> FailedLoading;
        public event EventHandler<NewLoadingEventArgs> ReachedError500;
        public event EventHandler<AddressChangedEventArgs> AddressChanging;

        public event EventHandler<AddressChangedEventArgs> AddressChanged;
        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;
        public event RunJavascriptCallback OnRunJavascriptCallback;
        public event RunJavascriptCallback OnEventListenerAdded;
        public event RunJavascriptCallback OnEventListenerRemoved;
        public event EventHandler<TitleChangedEventArgs> TitleChanged;
        public event EventHandler<FaviconChangedEventArgs> FaviconChanged;
        public event EventHandler<StatusMessageEventArgs> StatusMessage;
        public event EventHandler<CertificateErrorEventArgs> CertificateError;
        public event EventHandler<ContentSizeChangedEventArgs> ContentSizeChanged;
        public event Action<string> BeganNavigation;
        public event EventHandler<ProcessTerminatedEventArgs> ProcessTerminated;
        public event Action<IWebBrowser, bool> ProxyProcessProcessTerminated;
        public event EventHandler<FindResultsEventArgs> FindResults;
        public event BeforeShowJSDialogDelegate OnBeforeShowJSDialog;
        public event EventHandler Disposed;
        public event EventHandler<NewRenderFrameHostEventArgs> RenderFrameHostCreated;
        public event EventHandler<ConsolMessageEventArgs> ConsoleMessage;
        public event EventHandler Closing;

        /// <summary>
        /// Holds copies of process messages that could not be sent yet; TrySendMessages drains it
        /// and disposes each copy, and Dispose disposes whatever is left.
        /// </summary>
        private Queue<CefProcessMessageHolder> _messageQueue = new Queue<CefProcessMessageHolder>();

        public static bool DisableOopifs = false;
        public static bool EnableOopifsConsolLogs = false;
        /// <summary>
        /// Guards browser creation, navigation, message sending, termination and Dispose; callers
        /// inside it may take the _messageQueue lock, always in that order.
        /// </summary>
        private object _sync = new object();

        #region Navigator

        public bool CanGoForward()
        {
            return _browser?.CanGoForward ?? false;
        }

        public void GoForward()
        {
            _browser?.GoForward();
        }

        public bool CanGoBack()
        {
            return _browser?.CanGoBack ?? false;
        }

        public void GoBack()
        {
            _browser?.GoBack();
        }

        /// <summary>
        /// Reload errors are logged rather than thrown, so callers can reload a view whose renderer
        /// has gone away.
        /// </summary>
        public void Reload(bool ignoreCache = false)
        {
            try
            {
                if (ignoreCache)
                    _browser?.ReloadIgnoreCache();
                else
                    _browser?.Reload();
            }
            catch (Exception e)
            {
                s_Logger.LogErrorEx("Reload Error" + StartUrl, e);
            }
        }

        #endregion

        #region Zoom

        /// <summary>
        /// Steps are relative to the cached _zoomLevel rather than the host's current value;
        /// starting from 0, ZoomIn sends 1 and a following ZoomOut sends 0 again.
        /// </summary>
        public void ZoomIn()
        {
            SetZoom(_zoomLevel + 1);
        }

        public void ZoomOut()
        {
            SetZoom(_zoomLevel - 1);
        }

        public void Zoom(double zoomlevel)
        {
            SetZoom(zoomlevel);
        }

        /// <summary>
        /// Level 0 is the default zoom, the same value HandleAfterCreated expects to read from a
        /// new host.
        /// </summary>
        public void ResetZoom()
        {
            SetZoom(0);
        }
        #endregion

        /// <summary>
        /// Same as the IsVisibileToUser setter; a real change re-runs WasHidden with the stored
        /// hidden state.
        /// </summary>
        public void SetIsVisibleToUser(bool visible)
        {
            IsVisibileToUser = visible;
        }

        public bool IsVisibileToUser {
            get
            {
                return _isVisibileToUser;
            }
            set {
                if (value == _isVisibileToUser) {
                    return;
                }

                _isVisibileToUser = value;

                // Re-applies the last hidden state so the host sees the new visibility at once;
                // _wasHidden already holds the value combined with BackgroundOptimization.
                WasHidden(_wasHidden);
            }
        }
       

        /// <summary>
        /// Tells the CEF host whether to treat the view as hidden and, when it ends up visible,
        /// forces a resize and, for off-screen views, a move notification.
        /// </summary>
        public void WasHidden(bool wasHidden)
        {
            try
            {
              
                var host = this.Host;
                // With no host yet the raw request is only remembered, so a later
                // WasHidden(_wasHidden) call or visibility change replays it.
                if (IsDisposed || host == null)
                {
                    _wasHidden = wasHidden;
                    return;
                }
             
                bool wasHiddenChanged = false;
                bool wasHidden_notify_now = false;

                // Background pages are never reported as hidden, so their rendering keeps running;
                // the notify flag stays false, so they also get the resize below.
                if (IsBackgroundPage)
                {
                    wasHiddenChanged = false;
                    host.WasHidden(wasHiddenChanged);
                }
                else
                {
                    // calculate notification args
                    wasHiddenChanged = wasHidden && BackgroundOptimization;
                    // The host is told hidden if the view is hidden and BackgroundOptimization is
                    // on, or if it is not visible to the user. Example: wasHidden true,
                    // BackgroundOptimization false, visible true gives false, so the page keeps
                    // rendering.
                    wasHidden_notify_now = wasHiddenChanged || !_isVisibileToUser;


                    // notify
                    host.WasHidden(wasHidden_notify_now);

                   
                }

                // update internal state only if notification func
                // completed and did not throw any exceptions
                if (wasHiddenChanged != _wasHidden)
                    _wasHidden = wasHiddenChanged;

               
                // A view that is now shown gets a resize so CEF repaints at the current size;
                // off-screen views also get move and screen-info updates, as their position comes
                // from the control rather than a native window.
                if (!wasHidden_notify_now)
                {
                    host.WasResized();

                    if (_isOSR)
                        NotifyMove();
                }
               
            }
            catch (Exception ex)
            {

                // Host failures here are only logged as warnings, so a visibility change never
                // throws to the caller.
                s_Logger.LogWarningEx("WasHidden:" + StartUrl, ex);
            }
        }

        public void WasResized()
        {
            try
            {
                if (!IsDisposed)
                {
                    // Skips disposed views, whose cached host has already been released.
                    Host?.WasResized();
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogWarningEx("WasResized:" + StartUrl, ex);
            }
        }

        public void StopLoad()
        {
            _browser?.StopLoad();
        }

        /// <summary>
        /// True if either the host reports audio muted or this view asked to be muted; an error
        /// while querying the host reads as not muted.
        /// </summary>
        public bool IsMuted
        {
            get
            {
                try
                {
                    var host = this.Host;
                    return host == null ? _muted : (host.IsAudioMuted || _muted);
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Hosts whose audio stays on when SetMute mutes with exclusions; passed to the host
        /// together with kExcludedMuteSchemes.
        /// </summary>
        public string[] MuteExcludedHosts
        {
            get; set;
        }


        /// <summary>
        /// The requested state is stored before the host check, so muting a view whose browser is
        /// not created yet returns false, and HandleAfterCreatedMT re-applies the stored mute once
        /// the host exists.
        /// </summary>
        public virtual bool SetMute(bool mute, bool discard_excluded = false)
        {

            bool wasChanged = _muted != mute;
            _muted = mute;

            var host = this.Host;
            if (host == null)
            {
                return false;
            }

            // Default muting goes through the overload with exclusion lists, so the excluded
            // schemes and hosts keep playing.
            if (mute && !discard_excluded)
            {
                host.SetAudioMuted(mute, kExcludedMuteSchemes, this.MuteExcludedHosts);
            }
            else
            {
                // When muting without exclusions and the view was already muted, the host is first
                // unmuted so that the following full mute replaces any earlier exclusion-based
                // mute.
                if (mute)
                {
                    if (!wasChanged)
                    {
                        host.SetAudioMuted(false);
                    }
                }
                host.SetAudioMuted(mute);
            }

            return true;
        }

        /// <summary>
        /// Runs the script in the main frame only; the frameName argument is not used for frame
        /// selection, and errors are logged with the script text and start URL.
        /// </summary>
        public void ExecuteJavaScript(string javaScript, string frameName)
        {
            try
            {
                if (_browser == null)
                    return;

                using (var mainFrame = _browser?.GetMainFrame())
                {
                    if (mainFrame == null)
                    {
                        return;
                    }

                    mainFrame.ExecuteJavaScript(javaScript, null, 0);
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx(string.Format("ExecuteJavascript '{0}' on browser '{1}' error",
                    javaScript, this.StartUrl), ex);
            }
        }

        /// <summary>
        /// The url and line are passed to CEF as the script's source location, which appears in
        /// console messages and stack traces for the script.
        /// </summary>
        public void ExecuteJavaScript(string code, string url, int line)
        {
            if (_browser == null)
                return;
            try
            {
                using (var mainFrame = _browser?.GetMainFrame())
                {
                    if (mainFrame == null)
                    {
                        return;
                    }
                    mainFrame.ExecuteJavaScript(code, url, line);

                }
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx(string.Format("ExecuteJavascript '{0}' on browser '{1}' error (url: {2}, line:{3}",
                                   code, this.StartUrl, url, line), ex);
            }
        }

        public string BrowserSubProcessPath
        {
            get; set;
        }

        /// <summary>
        /// Becomes true only at the end of HandleAfterCreatedMT, after the control has been
        /// notified and queued messages flushed.
        /// </summary>
        public bool IsBrowserViewCreated
        {
            get; private set;
        }

        /// <summary>
        /// Empty or null URLs are ignored; leading whitespace is trimmed before loading.
        /// </summary>
        public void Navigate(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }


            url = url.TrimStart();

            // Holding _sync keeps a navigation from running during browser creation, termination
            // or Dispose.
            lock (_sync)
            {
                // A view whose renderer has terminated refuses navigation until it is rebuilt.
                if (IsTerminated)
                {
                    s_Logger.LogWarning("View was terminated: " + _sync?.ToString());

                    return;
                }

                if (_browser != null)
                {
                    using (var mainFrame = _browser?.GetMainFrame())
                    {
                        // Only a valid main frame is asked to load; CurrentUrl is then updated and
                        // BeganNavigation raised synchronously on the calling thread.
                        if (mainFrame != null && mainFrame.IsValid)
                        {
                            mainFrame.LoadUrl(url);
                            CurrentUrl = url;
                            BeganNavigation?.Invoke(url);
                        }
                        else
                        {
                            s_Logger.LogWarning("Mainframe is null: " + url);
                        }
                    }
                }
                else
                {
                    // Before a browser exists the URL only becomes the start URL, and is pushed to
                    // the control; a failure in the control is ignored so the stored URL still
                    // applies.
                    StartUrl = url;
                    CurrentUrl = url;
                    try
                    {
                        _control.StartUrl = url;
                    }
                    catch
                    {
                    }
                }
            }
        }

        public bool IsOSR
        {
            get
            {
                return _isOSR;
            }
        }

        public virtual bool IsHostedFrame
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// With a handler attached, the arguments and decision callback are handed to the
        /// dispatcher thread synchronously; with none, the certificate is rejected at once by
        /// passing false to the callback.
        /// </summary>
        public void HandleCertificateError(string url, int certificateErrorCode, Action<bool> decisionCallback)
        {
            if (this.CertificateError != null)
            {
                var certificateErrorArguments = new CertificateErrorEventArgs(url, certificateErrorCode, decisionCallback);

                _dispatcer?.Invoke((Action<CertificateErrorEventArgs>)((a) =>
                {
                    this.CertificateError?.Invoke(this, a);
                }), new object[] { certificateErrorArguments });
            }
            else
            {
                s_Logger.LogWarning("No certificate handle: " + url);

                decisionCallback(false);
            }
        }

        /// <summary>
        /// Forwards the find progress to FindResults on the calling thread; the identifier argument
        /// is not passed on.
        /// </summary>
        public void HandleFindResults(int identifier, int count, CefRectangle selectionRect,
                                      int activeMatchOrdinal, bool finalUpdate)
        {
            this.FindResults?.Invoke(this, new FindResultsEventArgs(count, selectionRect, activeMatchOrdinal, finalUpdate));
        }

        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public IWebBrowser GetFrameBrowserView(string host, int frameId)
        {
            return null;
        }

        /// <summary>
        /// Handlers may set the ref flag to true to suppress the dialog; with no handler the dialog
        /// is allowed.
        /// </summary>
        public virtual bool SuppressJSMessage(string originUrl, bool isMainFrame, bool isIsolated)
        {
            bool suppress = false;
            this.OnBeforeShowJSDialog?.Invoke(this, originUrl, isMainFrame, isIsolated, ref suppress);

            return suppress;
        }

        /// <summary>
        /// Turns the host's occlusion tracking on or off; errors are logged with the requested
        /// value.
        /// </summary>
        public void TrackVisibility(bool enabled)
        {
            try
            {
                this.Host?.SetOcclusionEnabled(enabled);
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx(string.Format("Set track visibility ('{0}') error", enabled), ex);
            }
        }
      
        /// <summary>
        /// Opens a visible CEF DevTools window for this browser only when a host exists, DevTools
        /// are not disabled for this view and the global feature flag is on.
        /// </summary>
        public void OpenDefaultDevTools()
        {

            if (Host == null || this.DisableDevTools)
            {
                return;
            }
            if (!CommonFeatures.kEnableDevtools)
            {
                return;
            }
            var windowInfo = CefWindowInfo.Create();


            windowInfo.Hidden = false;

            Host.ShowDevTools(windowInfo, new DevToolsWebClient(), new CefBrowserSettings(), new CefPoint(0, 0));
        }


        #region private

        /// <summary>
        /// Used for browsers that CEF opened as popups: seeds all URL fields and the client, marks
        /// the view created so messages can be sent, and marks it a popup so OnContentSizeChanged
        /// reports sizes.
        /// </summary>
        internal void SetAsPopup(string startUrl, CefClient cefClient)
        {
            StartUrl = startUrl;
            CurrentUrl = StartUrl;
            HostCurrentUrl = startUrl;
            this.Client = cefClient;
            _created = true;
            IsPopUp = true;
        }

        protected WebBrowser()
        {
          
        }

        /// <summary>
        /// Lets subclasses built with the parameterless constructor attach their control later; it
        /// may be called only once per instance.
        /// </summary>
        protected void SetControl(IWebBrowserControl control)
        {
            this.InitControl(control);
        }

        public WebBrowser(IWebBrowserControl control)
        {
            this.InitControl(control);
        }
       
        /// <summary>
        /// Throws if a control is already attached. The view is off-screen exactly when the control
        /// implements IOSRBrowserControl, and the control's dispatcher becomes the thread used for
        /// events.
        /// </summary>
        private void InitControl(IWebBrowserControl control)
        {
            if (_control != null)
            {
                throw new InvalidOperationException("control already set");
            }

            _isOSR = control is IOSRBrowserControl;

            _control = control;
           
            _dispatcer = _control.Dispatcher;

            StartUrl = "about:blank";

            this.BackgroundOptimization = true;

            this.IsAccelerateOSRView = false;
        }

        /// <summary>
        /// Tells the host that the view moved and that screen information changed, so off-screen
        /// popups and menus are placed correctly; errors are ignored.
        /// </summary>
        internal void NotifyMove()
        {
            try
            {
                var host = this.Host;
                if (host == null) {
                    return;
                }

                host.NotifyMoveOrResizeStarted();
                host.NotifyScreenInfoChanged();

            }
            catch
            {
            }
        }

        /// <summary>
        /// The cache is updated only when a host exists, so zoom requests before creation are
        /// dropped; the log line shows the previous and requested levels.
        /// </summary>
        private void SetZoom(double zoom)
        {
            var prevZoomLevel = _zoomLevel;
            try
            {
               var host = this.Host;
                if (host == null)
                {
                    return;
                }

                _zoomLevel = zoom;
                host.SetZoomLevel(_zoomLevel);

            }
            catch (Exception ex)
            {
                s_Logger.LogWarningEx(string.Format("SetZoom {0} error {1} -> {2}:", StartUrl, prevZoomLevel, zoom), ex);
            }
        }

        /// <summary>
        /// Tears down in order: pending messages, the Closing event, the control reference, the CEF
        /// host, the browser and the client, then the Disposed event and every event subscription.
        /// </summary>
        private void Dispose(bool disposing)
        {

            lock (_sync)
            {
                Extension = null;
                if (!IsDisposed && _isIxneviaExtension)
                {
                    s_Logger.LogInfo(string.Format("Dispose Browser host: {0} - {1} (from js: {2})",
                       WindowName, StartUrl, _closedByCef));
                }

                // Queued copies are disposed here because TrySendMessages will never run for them
                // after teardown.
                lock (_messageQueue)
                {
                    foreach (var item in _messageQueue)
                    {
                        item.Message?.Dispose();
                        item.Message = null;
                    }
                    _messageQueue.Clear();
                }

                // Closing is raised while the control and browser are still attached, so handlers
                // can still reach them.
                this.NotifyOnBeforeClose();

                this._control = null;

                if (_browserHost != null)
                {
                    // A forced close is requested only when CEF did not start the close itself;
                    // failures are ignored so the rest of teardown still runs.
                    if (!_closedByCef)
                    {
                        try
                        {
                            _browserHost?.CloseBrowser(forceClose: true);
                        }
                        catch
                        {

                        }
                    }

                    try
                    {
                        _browserHost?.Dispose();
                    }
                    catch { }
                    this._browserHost = null;
                }

                _browser?.Dispose();
                _browser = null;
                _browserIdentifier = -1;

                if (this.Client != null)
                {
                    (this.Client as IDisposable)?.Dispose();
                    this.Client = null;
                }

                try
                {
                    // Handler exceptions are swallowed so that the state below is always reset.
                    Disposed?.Invoke(this, EventArgs.Empty);
                }
                catch { }

                IsDisposed = true;

                this.BrowserViewCreated = null;

                this.BeginLoading = null;
                this.FinishLoading = null;
                this.FailedLoading = null;
                this.ReachedError500 = null;
                this.AddressChanged = null;
                this.AddressChanging = null;
                this.OnRunJavascriptCallback = null;
                this.LoadingStateChanged = null;
                this.TitleChanged = null;
                this.StatusMessage = null;
                this.BeganNavigation = null;
                this.ProcessTerminated = null;
                this.ProxyProcessProcessTerminated = null;
                this.FaviconChanged = null;
                this.CertificateError = null;
                this.ContentSizeChanged = null;
                this.OnEventListenerRemoved = null;
                this.OnEventListenerAdded = null;
                this.RenderFrameHostCreated = null;
                this.OnBeforeShowJSDialog = null;
                this.ConsoleMessage = null;
                this.Disposed = null;
                this.Closing = null;

                // Marked again after clearing the events; along with _created false and a null
                // dispatcher, later callbacks find the view inert.
                IsDisposed = true;
                this._created = false;
                _dispatcer = null;
            }
        }

        /// <summary>
        /// Sends every queued message to the current main frame, in the order queued, once a
        /// browser exists.
        /// </summary>
        private void TrySendMessages()
        {
            try
            {
                lock (_sync)
                {
                    if (_browser == null || _messageQueue.Count == 0)
                    {
                        return;
                    }

                    // The queue is copied and cleared under its own lock, so SendProcessMessage
                    // can enqueue new messages while this snapshot is being sent.
                    CefProcessMessageHolder[] queue;
                    lock (_messageQueue)
                    {
                        queue = _messageQueue.ToArray();
                        _messageQueue.Clear();
                    }

                    foreach (var msg in queue)
                    {

                        // A failed send is ignored and the copy is still disposed, so a message
                        // that fails here is dropped rather than queued again.
                        try
                        {
                            using (var mainFrame = _browser?.GetMainFrame())
                            {
                                mainFrame.SendProcessMessage(msg.Target, msg.Message);
                            }
                        }
                        catch
                        {
                        }

                        msg.Message?.Dispose();
                        msg.Message = null;
                    }
                }
            }
            catch (Exception e)
            {
                s_Logger.HandleCatch(e);
            }
        }

        /// <summary>
        /// Returns true when the message was sent or can be dropped, and false when the caller
        /// should queue it for later.
        /// </summary>
        private bool TrySendMessage(CefProcessId processId, string frameId, CefProcessMessage message)
        {
            lock (_sync)
            {
                if (_browser == null || message == null)
                {
                    return false;
                }

                // Messages sent to a disposed view are reported as handled, so they are dropped
                // rather than queued.
                if (IsDisposed)
                {
                    return true;
                }

                // Before creation finishes, or without a start URL, messages must wait in the
                // queue.
                if (!_created || string.IsNullOrEmpty(StartUrl))
                {
                    return false;
                }

                // Older queued messages go out first so the renderer receives them in send order.
                if (_messageQueue.Count != 0)
                {
                    TrySendMessages();
                }

                CefFrame frame = null;
                if (frameId == kMainFrameId)
                {
                    frame = _browser?.GetMainFrame();
                }
                else
                {
                    // If the frame id does not resolve, for example because that frame has gone,
                    // the message is sent to the main frame instead.
                    frame = _browser?.GetFrameByIdentifier(frameId);
                    if (frame == null)
                    {
                        // try fallback on main frame
                        frame = _browser?.GetMainFrame();
                    }
                }

                // Only the frame wrapper is disposed here; the message itself is not disposed by
                // this method.
                frame?.SendProcessMessage(processId, message);
                frame?.Dispose();
                return true;
            }
        }

        #endregion

        #region Protected

        /// <summary>
        /// Fills the rectangle with the control's screen position and size; when the control
        /// reports failure, the rectangle is left unchanged and false is returned.
        /// </summary>
        internal bool GetRootScreenRect(ref CefRectangle rect)
        {
            int x = 0;
            int y = 0;
            int width = 0;
            int height = 0;

            if (!_control.GetScreenRect(ref x, ref y, ref width, ref height))
            {
                return false;
            }
            rect.X = x;
            rect.Y = y;
            rect.Width = width;
            rect.Height = height;

            return true;
        }

        /// <summary>
        /// The result is never smaller than 1 by 1, also when there is no control or reading its
        /// size fails. Example: a control 800.6 by 0 wide yields 800 by 1, as fractions are
        /// truncated.
        /// </summary>
        public void GetViewRect(out CefRectangle i_Rect)
        {
            try
            {
                if (_control == null)
                {
                    i_Rect = new CefRectangle(0, 0, 1, 1);
                    return;
                }
                var size = _control.ControlSize;
                i_Rect = new CefRectangle(0, 0, Math.Max(1, (int)size.Width), Math.Max(1, (int)size.Height));
            }
            catch
            {
                i_Rect = new CefRectangle(0, 0, 1, 1);
            }
        }

        /// <summary>
        /// Converts a point in view coordinates to screen coordinates through the control.
        /// </summary>
        internal void GetScreenPoint(int viewX, int viewY, ref int screenX, ref int screenY)
        {
            _control.GetScreenPoint(
              viewX,
              viewY,
              ref screenX,
              ref screenY);
        }

        internal Screen GetScreen()
        {
            return this._control?.GetScreen();
        }

        internal void NotifyLoadingStateChanged(bool isLoading,
                                                bool canGoBack,
                                                bool canGoForward)
        {
            this.LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(isLoading, canGoBack, canGoForward));
        }

        /// <summary>
        /// DidStartLoading stays true after the first load start of any frame.
        /// </summary>
        internal void NotifyLoadStart(string frameId, bool frameIsMain, string frameName, string frameUrl)
        {
            this.DidStartLoading = true;
            if (_isIxneviaExtension)
            {
                if (frameIsMain)
                {
                    s_Logger.LogInfo(string.Format("begin loading: {0} ({1})", frameUrl, this.WindowName));
                }
            }

            if (this.BeginLoading != null)
            {
                var data = new NewLoadingEventArgs
                {
                    FrameId = frameId,
                    IsMainFrame = frameIsMain,
                    Url = frameUrl,
                };
                // Dispatcher.Invoke blocks the calling thread until BeginLoading handlers have
                // finished on the dispatcher thread.
                _dispatcer?.Invoke(this.BeginLoading, this, data);
            }
        }

        /// <summary>
        /// A load end arriving after Dispose runs the teardown again instead of raising events.
        /// </summary>
        internal void NotifyLoadEnd(string frameId, bool frameIsMain, string frameName, string frameUrl, int httpStatusCode)
        {
            if (IsDisposed)
            {
                this.Dispose(true);
                return;
            }

            var data = new NewLoadingEventArgs
            {
                FrameId = frameId,
                IsMainFrame = frameIsMain,
                Url = frameUrl,
                ErrorCode = httpStatusCode

            };

            if (this.FinishLoading != null)
            {
                // FinishLoading runs to completion before IsErrorPage is set below, since both use
                // the same argument object and Invoke is synchronous.
                _dispatcer?.Invoke(FinishLoading, this, data);
            }

            // A 500 response additionally raises ReachedError500, with IsErrorPage set on the
            // shared arguments.
            if (httpStatusCode == 500 && ReachedError500 != null)
            {
                data.IsErrorPage = true;
                _dispatcer?.Invoke(ReachedError500, this, data);
            }


            // Each finished load flushes messages that were queued while the browser was not
            // ready.
            this.TrySendMessages();
        }

        /// <summary>
        /// Raises FailedLoading on the dispatcher thread with the error code and description, and
        /// IsErrorPage always set.
        /// </summary>
        internal void NotifyLoadFailed(string frameId, bool frameIsMain, string frameName, string frameUrl, int errorCode, string errorDescription)
        {
            if (FailedLoading != null)
            {
                var data = new NewLoadingEventArgs
                {
                    FrameId = frameId,
                    IsMainFrame = frameIsMain,
                    Url = frameUrl,
                    ErrorCode = errorCode,
                    IsErrorPage = true,
                    errorText = errorDescription

                };
                _dispatcer?.Invoke(this.FailedLoading, this, data);
            }
        }

        /// <summary>
        /// AddressChanging runs synchronously on the calling thread before HostCurrentUrl changes;
        /// AddressChanged is posted and reads the event when it runs, so a Dispose in between skips
        /// it.
        /// </summary>
        internal void OnAddressChanged(string address)
        {
            this.AddressChanging?.Invoke(this, new AddressChangedEventArgs(address));
            this.HostCurrentUrl = address;
            if (this.AddressChanged != null)
            {
                _dispatcer?.BeginInvoke((Action)(() =>
                {
                    this.AddressChanged?.Invoke(this, new AddressChangedEventArgs(address));
                }));
            }
        }

        /// <summary>
        /// The handler is captured before posting, so the status message still reaches handlers
        /// that were subscribed when the call was made, even if the event is cleared before the
        /// post runs.
        /// </summary>
        internal void OnStatusMessage(string value)
        {
            var handler = StatusMessage;
            if (handler != null)
            {
                _dispatcer.BeginInvoke((Action)(() =>
                {
                    handler?.Invoke(this, new StatusMessageEventArgs(value));
                }));
            }
        }

        /// <summary>
        /// As with status messages, the handler captured at call time runs later on the dispatcher
        /// thread.
        /// </summary>
        internal void OnTitleChange(string title)
        {
            var handler = TitleChanged;
            if (handler != null)
            {
                _dispatcer.BeginInvoke((Action)(() =>
                {
                    handler?.Invoke(this, new TitleChangedEventArgs(title));

                }));
            }
        }

        /// <summary>
        /// Icon URLs are passed on unchanged to the captured handler on the dispatcher thread.
        /// </summary>
        internal void OnFaviconUrlChange(string[] iconUrls)
        {
            var handler = FaviconChanged;
            if (handler != null)
            {
                _dispatcer?.BeginInvoke((Action)(() =>
                {

                    handler?.Invoke(this, new FaviconChangedEventArgs(iconUrls));
                }));
            }
        }

        /// <summary>
        /// Raised on the calling thread, unlike most events here.
        /// </summary>
        internal void OnConsoleMessage(LoggerSeverity severity, string msg, string source, int line)
        {
            this.ConsoleMessage?.Invoke(this, new ConsolMessageEventArgs(severity, msg, source, line));
        }

        internal virtual void OnFullscreenModeChange(bool fullscreen)
        {
            this._control.FullScreenMode = fullscreen;
        }

        internal virtual void OnTooltip(string text)
        {
            this._control.OnTooltip(text);
        }

        /// <summary>
        /// Gives OnRunJavascriptCallback handlers a chance to handle a call from page script; if
        /// none sets Handled, or a handler throws, the call is logged as critical and an attached
        /// debugger breaks.
        /// </summary>
        internal void NotifyFunctionCallback(string objectName, string funcName, object[] args, string odkObjectId)
        {

            try
            {
                var info = new JavascriptCallbackInfo()
                {
                    ObjectName = objectName,
                    FunctionName = funcName,
                    OdkObjectId = odkObjectId,
                    Parameters = args
                };
                this.OnRunJavascriptCallback?.Invoke(info);
                if (info.Handled)
                {
                    return;
                }
            }
            catch (Win32Exception ex)
            {
                s_Logger.LogWarningEx(string.Format("JS api error (native {0} {1})", ex.NativeErrorCode, ex.Message)
                    + " " + objectName + "." + funcName + " '" + StartUrl + "'", ex);
            }
            catch (Exception ex)

            {
                s_Logger.LogWarningEx("JS api error " + objectName + "." + funcName + " '" + StartUrl + "'", ex);
            }

            s_Logger.LogCritical("js api not implemented " + objectName + "." + funcName + " '" + this.StartUrl + "'");
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        /// <summary>
        /// Reports a script listener being added or removed to the matching event on the calling
        /// thread.
        /// </summary>
        internal void NotifyEventListernerChanged(string objectName, string funcName, bool add)
        {
            var info = new JavascriptCallbackInfo()
            {
                ObjectName = objectName,
                FunctionName = funcName
            };
            if (add)
            {
                OnEventListenerAdded?.Invoke(info);
            }
            else
            {
                OnEventListenerRemoved?.Invoke(info);
            }
        }

       

        /// <summary>
        /// Runs at most once per view: IsTerminated is set under _sync, so repeated termination
        /// reports return early, and Navigate refuses further navigation.
        /// </summary>
        internal void RenderProcessTerminated(bool crashed, ProcessTerminationStatus? reason = null)
        {
            try
            {

                lock (_sync)
                {
                    if (this.IsTerminated)
                    {
                        return;
                    }
                    this.IsTerminated = true;
                }

                // The control is told synchronously on the calling thread; the ProcessTerminated
                // event is then posted to the dispatcher thread.
                _control?.RenderProcessTerminated(crashed, reason);
                if (ProcessTerminated == null)
                {
                    return;
                }


                _dispatcer?.BeginInvoke((Action)(() =>
                {
                    try
                    {
                        ProcessTerminated?.Invoke(this,
                          new ProcessTerminatedEventArgs(crashed, reason));
                    }
                    catch (Exception ex)
                    {
                        s_Logger.LogErrorEx("ProcessTerminated invoke error " + this.StartUrl
                          + " (" + reason?.ToString() + ")", ex);
                    }
                }));
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Render process termination error " + this.StartUrl
                   + " (" + reason?.ToString() + ")", ex);
            }
        }

        /// <summary>
        /// Every status except AbnormalTermination is reported as crashed; AbnormalTermination
        /// itself gives crashed false.
        /// </summary>
        internal void RenderProcessTerminated(CefTerminationStatus status)
        {
            bool crashed = status != CefTerminationStatus.AbnormalTermination;
            this.RenderProcessTerminated(crashed, ProcessTerminatedEventArgs.ToProcessTerminationStatus(status));
        }

        /// <summary>
        /// Forwards another process's termination to ProxyProcessProcessTerminated on the
        /// dispatcher thread; handler exceptions are logged.
        /// </summary>
        internal void OnProxyRenderProcessTerminated(bool abnormally)
        {
            if (ProxyProcessProcessTerminated == null)
            {
                return;
            }

            _dispatcer?.BeginInvoke((Action)(() =>
            {
                try
                {
                    ProxyProcessProcessTerminated?.Invoke(this, abnormally);
                }
                catch (Exception ex)
                {
                    s_Logger.LogErrorEx("OnProxyRenderProcessTerminated invoke error " + this.StartUrl, ex);
                }
            }));
        }

        /// <summary>
        /// Hands a software-rendered frame to an off-screen control. Windowed views and views whose
        /// control is gone ignore it.
        /// </summary>
        internal void HandleViewPaint(CefPaintElementType type, CefRectangle[] dirtyRects, IntPtr buffer, int width, int height)
        {

            if (!_isOSR)
            {
                return;
            }

            if (_control == null)
            {
                return;
            }

            // After an accelerated paint, the next software paint is skipped and the flag cleared.
            // Example: accelerated paint sets it, the next software paint is dropped, the one
            // after is drawn.
            if (this.IsAccelerateOSRView)
            {
                this.IsAccelerateOSRView = false;
                return;
            }
            this.IsAccelerateOSRView = false;


            try
            {
                ((IOSRBrowserControl)_control).HandleViewPaint(dirtyRects, buffer, width, height, isPopup: type == CefPaintElementType.Popup);
            }
            catch (Exception e)
            {
                s_Logger.LogErrorEx("HandleViewPaint error" + this.StartUrl, e);
            }
        }


        /// <summary>
        /// Sets the flag consulted by HandleViewPaint, then passes the shared texture handle to the
        /// off-screen control; errors, including a control that is not off-screen, are logged.
        /// </summary>
        internal void HandleAcceleratedPaint(CefPaintElementType type, CefRectangle[] dirtyRects, IntPtr sharedHandle)
        {

            try
            {
                this.IsAccelerateOSRView = true;

                ((IOSRBrowserControl)_control).HandleAcceleratedPaint(dirtyRects, sharedHandle,
                  isPopup: type == CefPaintElementType.Popup);
            }
            catch (Exception e)
            {

                s_Logger.LogErrorEx("HandleAcceleratedPaint error" + this.StartUrl, e);
            }
        }

        internal void SetPopupSize(CefRectangle rect)
        {
            _control?.SetPopupSize(rect);
        }

        internal void SetPopupVisibility(bool visible)
        {
            _control?.SetPopupVisibility(visible);
        }

        internal IWebBrowser OpenPopup(string url, CefWindowInfo windowInfo, CefPopupFeatures popupFeatures)
        {
            return _control.OpenPopup(url, windowInfo, popupFeatures);
        }

        internal bool OnCursorChange(IntPtr cursorHandle, CefCursorType type, CefCursorInfo customCursorInfo)
        {
            // Reports true only when a control exists and accepted the cursor; custom cursors are
            // flagged to the control.
            return _control?.SetCursor(cursorHandle, type == CefCursorType.Custom) == true;
        }

        internal bool OnPreKeyEvent(CefKeyEvent keyEvent)
        {
            return _control?.OnPreKeyEvent(keyEvent) == true;
        }

        /// <summary>
        /// Only popups report content size. Sizes below 100 by 100 are ignored, larger ones clamped
        /// to 500 by 1000. Example: 800 by 300 becomes 500 by 300; 90 by 400 raises nothing.
        /// </summary>
        internal void OnContentSizeChanged(int width, int height)
        {
            if (!this.IsPopUp)
            {
                return;
            }

            if (width < kPopupMinSize.Width || height < kPopupMinSize.Height)
            {
                return;
            }

            if (width > kPopupMaxSize.Width)
            {
                width = kPopupMaxSize.Width;
            }

            if (height > kPopupMaxSize.Height)
            {
                height = kPopupMaxSize.Height;
            }
            ContentSizeChanged?.Invoke(this, new ContentSizeChangedEventArgs(new System.Drawing.Size(width, height)));
        }

        /// <summary>
        /// Records that CEF started closing the browser, so Dispose does not ask for a second
        /// close.
        /// </summary>
        internal void OnCefDoClose()
        {
            _closedByCef = true;
        }

        /// <summary>
        /// Raised on the calling thread; IsSubFrame carries the cross-process flag, and the frame
        /// URL and main-frame flag are not passed on.
        /// </summary>
        internal void OnRenderFrameHostCreated(string siteUrl, string frameUrl, int pid, bool isMain, bool isCrossProcess)
        {
            this.RenderFrameHostCreated?.Invoke(this, new NewRenderFrameHostEventArgs
            {
                SiteUrl = siteUrl,
                PID = pid,
                IsSubFrame = isCrossProcess
            });
        }

        #endregion
        #region internal

        /// <summary>
        /// Starts browser creation. _created is set first so TrySendMessage can work once the
        /// browser arrives; old-style DevTools controls and browsers created by CEF return here, as
        /// they get their browser another way.
        /// </summary>
        public void Init(string startUrl, CefWindowInfo windowInfo, CefBrowserSettings settings)
        {
            _created = true;
            if (this.Control != null && this.Control.IsOldStyleDevTools)
            {
                return;
            }

            if (this.CreatedByCef)
            {
                return;
            }

            // Creation always uses the Alloy runtime style, and the window name falls back to an
            // empty string.
            windowInfo.RuntimeStyle = CefRuntimeStyle.Alloy;
            windowInfo.Name = WindowName ?? "";
            // Views that render through a shared texture start in accelerated mode, so
            // HandleViewPaint skips software frames until accelerated paints stop.
            this.IsAccelerateOSRView = windowInfo.SharedTextureEnabled;
            this.SetBrowserSetting(startUrl, settings);


            this.StartUrl = !string.IsNullOrEmpty(startUrl) ? startUrl : "about:blank";

            this._isIxneviaExtension = this.StartUrl.StartsWith("ixnevia-extension") || this.Extension != null;

            this.CurrentUrl = this.StartUrl;

            lock (_sync)
            {
                if (_browser != null)
                {
                    return;
                }

                // CreateBrowserSync must run on the CEF UI thread, so the rest of creation is
                // scheduled there and Init returns before the browser exists.
                CefUtils.RunTaskOnThread(CefThreadId.UI, (x) =>
                {
                    lock (_sync)
                    {
                        try
                        {
                            CefBrowser browser = null;

                            // A view disposed before the task runs creates no browser and is
                            // marked not created.
                            if (this.IsDisposed)
                            {
                                s_Logger.LogWarning("Create browser view after disposed: " + startUrl);
                                this._created = false;
                                return;
                            }

                            var osrControl = _control as IOSRBrowserControl;
                            if (_isIxneviaExtension)
                            {
                                s_Logger.LogInfo("Create browser host: {0} (accelerated:{1} direct:{2} hardware acceleration:{3})",
                                   startUrl, windowInfo.SharedTextureEnabled, osrControl != null && ((windowInfo.SharedTextureEnabled
                                     && osrControl.EnableOptimizedAccelection)
                                        || osrControl.EnableDirectRendering),
                                        !windowInfo.ForceSoftwareCompositor
                                       );
                            }

                            var ext = this.Extension as IExtension;
                            // For extension views whose start URL lacks the extension scheme, the
                            // tracker is given the extension's own URL built from its UID;
                            // otherwise it gets the start URL.
                            using (new BrowserProcesURLTracker(_isIxneviaExtension && !this.StartUrl.StartsWith("ixnevia-extension") ? "ixnevia-extension://" + ext.UID : startUrl, _control.DisplayName))
                            {
                                browser = CefBrowserHost.CreateBrowserSync(windowInfo, this.Client, settings, this.StartUrl, this.GetExtraIfno(), null);
                            }
                            // Settings are disposed once creation has used them.
                            settings.Dispose();
                            // If a browser with the same identifier is already attached, the new
                            // instance is released and the existing one kept.
                            if (_browser != null && browser.Identifier == _browser.Identifier)
                            {
                                if (browser?.IsSame(this._browser) == false)
                                {
                                    s_Logger.LogWarning("Same browser already created " +
                                       $"'{startUrl}' [same:{browser?.IsSame(this._browser)}] ");
                                }
                                browser.Dispose();
                                return;
                            }
                            this.HandleAfterCreated(browser);
                        }
                        catch (Exception ex)
                        {
                            s_Logger.LogErrorEx("CreateBrowserSync error: " + startUrl, ex);
                        }
                        finally
                        {
                            // Whatever happened above, _created ends up true only when a browser
                            // is attached.
                            _created = this._browser != null;
                        }
                    }

                }, this);
            }
        }


        internal void NotifyOnBeforeClose()
        {

            this.Closing?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Copies the control's extra info into a CEF dictionary for the renderer. Strings, ints
        /// and bools keep their type; other values become their string form and null becomes an
        /// empty string. A failing entry is skipped.
        /// </summary>
        private CefDictionaryValue GetExtraIfno()
        {
            var info = this._control?.GetWebBrowserExtraInfo();
            if (info == null)
            {
                return null;
            }

            CefDictionaryValue dict = CefDictionaryValue.Create();
            foreach (var pair in info)
            {
                try
                {
                    if (pair.Value is string)
                    {
                        dict.SetString(pair.Key, (string)pair.Value);
                    }
                    else if (pair.Value is int)
                    {
                        dict.SetInt(pair.Key, (int)pair.Value);
                    }
                    else if (pair.Value is bool)
                    {
                        dict.SetBool(pair.Key, (bool)pair.Value);
                    }
                    else
                    {
                        dict.SetString(pair.Key, pair.Value?.ToString() ?? string.Empty);
                    }
                }
                catch
                {

                }
            }

            return dict;
        }



        /// <summary>
        /// Applies per-view settings only for a start URL that CEF can parse; for an empty or
        /// unparseable URL the settings stay as the caller built them.
        /// </summary>
        private void SetBrowserSetting(string startUrl, CefBrowserSettings settings)
        {
            if (string.IsNullOrEmpty(startUrl))
            {
                return;
            }

            CefUrlParts urlFileParts = null;
            if (!CefRuntime.ParseUrl(startUrl, out urlFileParts) || urlFileParts == null)
            {
                return;
            }

            settings.AllowLocalFileAccess = AllowLocalFileAccess;
            // OOPIF console messages stay disabled unless this view or the static switch enables
            // them.
            settings.DisableOOPIFSConsoleMesssages = !(EnableTopSiteIsolationConsoleMessages || EnableOopifsConsolLogs);
            settings.BrowserSubprocessPath = this.BrowserSubProcessPath;
            if (!settings.DisableOOPIFSConsoleMesssages)
            {
                s_Logger.LogInfo("OOPIFS console message enabled for:" + startUrl);
            }
        }
     
        #endregion 


        #region Host

        /// <summary>
        /// Gets the host from the browser once and caches it, using a double-checked lock on this
        /// instance; returns null until a browser is attached, and Dispose clears the cache.
        /// </summary>
        public virtual CefBrowserHost Host
        {
            get
            {
                if (_browser == null)
                {
                    return null;
                }

                if (_browserHost != null)
                {
                    return _browserHost;
                }
                lock (this)
                {

                    if (_browserHost != null)
                    {
                        return _browserHost;
                    }


                  
                    _browserHost = _browser?.GetHost();
                }
                return _browserHost;
            }
        }

        /// <summary>
        /// Sends to the renderer process, targeting the main frame unless a frame id is given.
        /// </summary>
        public void SendProcessMessage(CefProcessMessage message, string frameId = kMainFrameId)
        {
            this.SendProcessMessage(CefProcessId.Renderer, message, frameId);
        }
        /// <summary>
        /// Sends now when possible; otherwise a copy is queued, so the caller's message is never
        /// stored. Messages sent after Dispose are dropped.
        /// </summary>
        public virtual void SendProcessMessage(CefProcessId processId, CefProcessMessage message, string frameId = kMainFrameId)
        {
            try
            {
                if (IsDisposed)
                {
                    return;
                }

                if (!TrySendMessage(processId, frameId, message))
                {
                    var holder = new CefProcessMessageHolder { Target = processId, Message = message.Copy(), FrameId = frameId };
                    lock (_messageQueue)
                    {
                        _messageQueue.Enqueue(holder);
                    }
                }
            }
            catch (Exception e)
            {
                s_Logger.HandleCatch(e);
            }
        }

        /// <summary>
        /// A queued message with its target process and frame id; the copy is owned by the queue
        /// and disposed after sending or at Dispose.
        /// </summary>
        private class CefProcessMessageHolder
        {
            internal CefProcessId Target { get; set; }
            internal CefProcessMessage Message { get; set; }
            internal string FrameId { get; set; }
        }


        /// <summary>
        /// Attaches the browser exactly once; later calls return without using the new browser.
        /// Zoom is read from the host, and the remaining setup is posted to the dispatcher at
        /// Render priority.
        /// </summary>
        public void HandleAfterCreated(CefBrowser browser)
        {
            try
            {
                lock (_sync)
                {
                    if (_browser != null)
                    {
                        return;
                    }

                    _browser = browser;
                    _browserIdentifier = browser?.Identifier ?? -1;
                    var host = this.Host;
                    if (host != null)
                    {
                        _zoomLevel = host.GetZoomLevel();
                        Debug.Assert(Math.Abs(_zoomLevel) < 0.001f);
                    }

                    _dispatcer?.BeginInvoke((Action)(() =>
                    {
                        this.HandleAfterCreatedMT();
                    }), DispatcherPriority.Render);
                }

            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("HandleAfterCreated error:" + StartUrl, ex);
            }
        }


        /// <summary>
        /// Finishes creation on the dispatcher thread. Views disposed meanwhile are skipped;
        /// otherwise the control is notified, DevTools opened if asked, a stored mute re-applied,
        /// queued messages flushed and BrowserViewCreated raised.
        /// </summary>
        private void HandleAfterCreatedMT()
        {
            try
            {
                lock (_sync)
                {
                    if (IsDisposed)
                    {
                        return;
                    }

                    var host = this.Host;

                    _control.OnBrowserViewCreated();

                    if (this.OpenDevTools && this._control is ISupportsBrowserDevtools) { 
                      ((ISupportsBrowserDevtools)this._control).OpenDevToolsWindow("", true, false);
                    }

                    

                    // Applies a mute requested before the host existed, when SetMute stored it but
                    // returned false.
                    if (host != null && this._muted)
                    {
                        s_Logger.LogInfo("Mute browser view after created " + this.StartUrl);
                        this.SetMute(this._muted);
                    }

                    TrySendMessages();

                    this.IsBrowserViewCreated = true;
                    BrowserViewCreated?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Browser view exception: " + this.StartUrl, ex);
            }
        }



        #endregion
    }
}
