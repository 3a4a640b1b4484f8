using Ixnevia.Cef.Common.Protocol;
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using Xilium.CefGlue;

namespace Ixnevia.Cef.Browser.Views
{
    /// <summary>
    /// Setting suppressMessage to true blocks the page's dialog.
    /// </summary>
    public delegate void BeforeShowJSDialogDelegate(IWebBrowser sender, string originUrl, bool isMainFrame, bool isIsolated, ref bool suppressMessage);

    /// <summary>
    /// An interface for the minimum capabilities that are required by browser clients
    /// </summary>
    public interface IWebBrowser
    {
        /// <summary>
        /// Host for the rendering control; the render handler reads its ScaleFactor for device
        /// scaling.
        /// </summary>
        IWebBrowserControl Control { get; }
        Dispatcher Dispatcher { get; }

        CefClient Client { get; }
        CefBrowserHost Host { get; }
        /// <summary>
        /// -1 marks the main view as a special case in the lifetime handler.
        /// </summary>
        int Identifier { get; }
        bool Created { get; }
        bool DidStartLoading { get; }
        bool DisableWebSecurity { get; set; }
        bool EnableTopSiteIsolationConsoleMessages {get;set;}
        bool AllowLocalFileAccess { get; set; }
        bool IsBackgroundPage { get; set; }
        bool DisableGPUComposition { get; set; }
        bool IsPopUp { get; }
        string StartUrl { get; }
        string HostCurrentUrl { get; }
        string WindowName { get; set; }
        bool IsTerminated { get; }
        bool BlockPopups { get; set; }

        /// <summary>
        /// True when the view was created in response to an engine popup request rather than by the
        /// app.
        /// </summary>
        bool CreatedByCef { get; set; }

        bool IsDevToolsView { get; set; }
        bool OpenDevTools { get; set; }
        bool IsExtensionMainView { get; set; }
        bool BlockTopWindowNavigation { get; set; }

        bool BackgroundOptimization { get; set; }

        bool IsIxneviaWebBrowser { get; set; }

        /// <summary>
        /// Request for a 60 frames per second render rate.
        /// </summary>
        bool ShouldUse60Fps { get; set; }

        bool IsDisposed { get; }

        object Extension { get; set; }

        bool IsLoading { get; }
        bool DisableDevTools { get; set; }
        /// <summary>
        /// True when painting goes through shared textures rather than CPU buffers.
        /// </summary>
        bool IsAccelerateOSRView { get; }

        /// <summary>
        /// Visibility flag is changed only through SetIsVisibleToUser.
        /// </summary>
        bool IsVisibileToUser { get; }
        void SetIsVisibleToUser(bool visible);

        bool CanGoForward();
        void GoForward();
        bool CanGoBack();
        void GoBack();
        void Reload(bool ignoreCache = false);
        void Zoom(double zoomlevel);

        void ZoomIn();
        void ZoomOut();
        void ResetZoom();

        void WasHidden(bool wasHidden);
        void WasResized();
        void StopLoad();

        bool IsMuted { get; }
        string[] MuteExcludedHosts { get; set; }
        /// <summary>
        /// discard_excluded decides whether MuteExcludedHosts are also muted; the result tells if
        /// the state changed.
        /// </summary>
        bool SetMute(bool mute, bool discard_excluded = false);


        string MainFrameUrl { get; }

        List<string> ExcludedApis { get; set; }

        /// <summary>
        /// url and line label the script in errors and stack traces.
        /// </summary>
        void ExecuteJavaScript(string code, string url, int line);

        /// <summary>
        /// Execute Javascript in the page frame asynchronously
        /// </summary>
        /// <param name="javaScript">The Javascript code string to execute</param>
        /// <param name="frameName">The frame identifier</param>
        void ExecuteJavaScript(string javaScript, string frameName);

        /// <summary>
        /// Navigate to the given URL asynchronously
        /// </summary>
        /// <param name="url">A fully qualified string indicating the target to navigate to</param>
        void Navigate(string url);

		//Called on the UI thread to provide the results of a certificate request.
		void HandleCertificateError(string url, int certificateErrorCode, Action<bool> decisionCallback);

		/// <summary>
		/// Handle the results of a find operation
		/// </summary>
		/// <param name="identifier">Find request identifier</param>
		/// <param name="count">The number of matches identified</param>
		/// <param name="selectionRect">Bounding box of the selected word</param>
		/// <param name="activeMatchOrdinal">Ordinal identifying which instance of count is currently selected (1-based) </param>
		/// <param name="finalUpdate">true if this is the final find notification</param>
		void HandleFindResults(int identifier, int count, CefRectangle selectionRect, int activeMatchOrdinal, bool finalUpdate);
        /// <summary>
        /// An empty frame id selects the main frame.
        /// </summary>
        void SendProcessMessage(CefProcessId processId, CefProcessMessage message, string framdId = "");
        void SendProcessMessage(CefProcessMessage message, string framdId = "");

        /// <summary>
        /// Finds the view hosting a given frame of a host, or null.
        /// </summary>
        IWebBrowser GetFrameBrowserView(string host, int frameId);

        /// <summary>
        /// Same decision as OnBeforeShowJSDialog, true meaning the dialog is hidden.
        /// </summary>
        bool SuppressJSMessage(string originUrl, bool isMainFrame, bool isIsolated);

        void TrackVisibility(bool enabled);

        void OpenDefaultDevTools();

        bool IsHostedFrame { get; }
        string BrowserSubProcessPath { get; set; }
        bool IsBrowserViewCreated { get; }

        bool IsOSR { get; }

        /// <summary>
        /// An event called after the underlying CEF browser view was created, this should replace the value of the IsBrowserViewCreated property
        /// </summary>
        event EventHandler BrowserViewCreated;

        event EventHandler<NewLoadingEventArgs> BeginLoading;
        event EventHandler<NewLoadingEventArgs> FinishLoading;
        event EventHandler<NewLoadingEventArgs> FailedLoading;
        /// <summary>
        /// Raised in addition to the normal load events for server error pages.
        /// </summary>
        event EventHandler<NewLoadingEventArgs> ReachedError500;

        event EventHandler<AddressChangedEventArgs> AddressChanging;
        event EventHandler<AddressChangedEventArgs> AddressChanged;
        event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;

        event EventHandler<TitleChangedEventArgs> TitleChanged;
        event EventHandler<StatusMessageEventArgs> StatusMessage;

        event EventHandler<CertificateErrorEventArgs> CertificateError;

        event EventHandler<FaviconChangedEventArgs> FaviconChanged;

        event Action<string> BeganNavigation;

        event RunJavascriptCallback OnRunJavascriptCallback;
        event RunJavascriptCallback OnEventListenerAdded;
        event RunJavascriptCallback OnEventListenerRemoved;

        event EventHandler<ProcessTerminatedEventArgs> ProcessTerminated;
        /// <summary>
        /// The flag is true when the proxy renderer ended with a non-zero status.
        /// </summary>
        event Action<IWebBrowser,bool> ProxyProcessProcessTerminated;

        event EventHandler<FindResultsEventArgs> FindResults;
		event EventHandler Disposed;
		event EventHandler<ConsolMessageEventArgs> ConsoleMessage;
        event BeforeShowJSDialogDelegate OnBeforeShowJSDialog;

        /// <summary>
        /// Raised for each frame host, giving its process id and whether it is cross-process.
        /// </summary>
        event EventHandler<NewRenderFrameHostEventArgs> RenderFrameHostCreated;
		event EventHandler Closing;
	}
}
