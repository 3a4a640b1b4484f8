/*
 * Event argument types that browser views pass to their handlers: console messages, navigation,
 * loading state, title, favicon, cursor, image, find, certificate and process-termination events.
 * Most are immutable once built. A few carry a settable Handled flag, and certificate errors carry
 * a callback through which the handler returns its decision.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Input;
using System.Windows;
using Xilium.CefGlue;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Cef.Browser;
using Ixnevia.Cef.Browser.Views.Controls.WPF;
using IxneVia.Client.CommonUtils.Logging;
using Ixnevia.Cef.Common;

namespace Ixnevia.Cef.Browser.Views
{
    /// <summary>
    /// A console message with its severity, source and line; TimeStamp is the local time at which
    /// the object was built.
    /// </summary>
    [EditorBrowsable]
    public class ConsolMessageEventArgs : EventArgs
    {
        public ConsolMessageEventArgs(LoggerSeverity loggerSeverity, string msg, string source, int line)
        {
            Severity = loggerSeverity;
            Message = msg;
            Source = source;
            Line = line;
            TimeStamp = DateTime.Now;
        }

        public LoggerSeverity Severity { get; private set; }
        public string Message { get; private set; }

        public string Source { get; private set; }
        public int Line { get; private set; }

        /// <summary>
        /// Can be set after construction and is left out of equality and hashing.
        /// </summary>
        public string RelativePath { get; set; }

        /// <summary>
        /// Two messages are equal when line, severity, source and message all match; TimeStamp and
        /// RelativePath are ignored, so the same message logged at different times compares equal.
        /// </summary>
        public bool Equals(ConsolMessageEventArgs obj)
        {
            if (Line != obj.Line)
                return false;
            if (Severity != obj.Severity)
                return false;
            if (Source != obj.Source)
                return false;
            if (Message != obj.Message)
                return false;
            return true;
        }

        /// <summary>
        /// XORs the same four fields that Equals compares, so equal messages hash alike; a null
        /// source or message contributes 0.
        /// </summary>
        public override int GetHashCode()
        {
            return (Line.GetHashCode()) ^ Severity.GetHashCode() ^ (Source?.GetHashCode() ?? 0) ^ (Message?.GetHashCode() ?? 0);
        }

        public DateTime TimeStamp { get; }
    }

    /// <summary>
    /// The setters are internal, so only this library fills in the site, sub-frame flag and process
    /// id.
    /// </summary>
    public class NewRenderFrameHostEventArgs
    {
        public string SiteUrl { get; internal set; }
        public bool IsSubFrame { get; internal set; }
        public Int32 PID { get; internal set; }
    }

    /// <summary>
    /// Reason is null when no termination status is given.
    /// </summary>
    public class ProcessTerminatedEventArgs : EventArgs
    {
        public ProcessTerminatedEventArgs(bool crashed, ProcessTerminationStatus? reason = null)
        {
            this.Crashed = crashed;
            this.Reason = reason;
        }

        public bool Crashed { get; private set; }
        public ProcessTerminationStatus? Reason { get; private set; }

        /// <summary>
        /// Maps the engine's status onto ProcessTerminationStatus by numeric value; if the cast
        /// throws, the reason is reported as null.
        /// </summary>
        internal static ProcessTerminationStatus? ToProcessTerminationStatus(CefTerminationStatus status)
        {
            try
            {
                return (ProcessTerminationStatus)status;
            }
            catch
            { 
                return null;
            }
        }
    }

    [EditorBrowsable]
    public sealed class AddressChangedEventArgs : EventArgs
    {
        private readonly string _address;

        public AddressChangedEventArgs(string address)
        {
            this._address = address;
        }

        public string Address
        {
            get { return _address; }
        }
    }

    /// <summary>
    /// Lets the handler accept or reject a certificate error; Continue passes the choice to the
    /// callback given by whoever raised the event.
    /// </summary>
    [EditorBrowsable]
    public sealed class CertificateErrorEventArgs : EventArgs
    {
        private System.Action<bool> m_DecisionAction;

        public CertificateErrorEventArgs(string url, int certificateErrorCode, System.Action<bool> decisionAction)
        {
            this.CertificateErrorCode = certificateErrorCode;
            this.URL = url;
            this.m_DecisionAction = decisionAction;
        }

        public int CertificateErrorCode { get; private set; }

        public string URL { get; private set; }

        /// <summary>
        /// Without a callback the decision is dropped; each call to Continue invokes the callback
        /// again.
        /// </summary>
        public void Continue(bool i_Allow)
        {
            if (m_DecisionAction != null)
            {
                m_DecisionAction.Invoke(i_Allow);
            }
        }

    }

    [EditorBrowsable]
    public class ContentSizeChangedEventArgs : EventArgs
    {
        public System.Drawing.Size ContentSize
        {
            get;
            private set;
        }

        public ContentSizeChangedEventArgs(System.Drawing.Size contentSize)
        {
            this.ContentSize = contentSize;
        }
    }

    [EditorBrowsable]
    public class CursorChangedEventArgs : EventArgs
    {
        /// <summary>
        /// A WPF cursor, assigned after construction.
        /// </summary>
        public Cursor Cursor { get; set; }

        public CursorChangedEventArgs()
        { }
    }

    /// <summary>
    /// Find-in-page progress: match count, the active selection's rectangle, its ordinal among
    /// matches, and whether this is the last update.
    /// </summary>
    [EditorBrowsable]
    public class FindResultsEventArgs : EventArgs
    {
        public int Count { get; set; }

        public CefRectangle SelectionRect { get; set; }

        public int ActiveMatchOrdinal { get; set; }

        public bool FinalUpdate { get; set; }

        public FindResultsEventArgs(int count, CefRectangle selectionRect, int activeMatchOrdinal, bool finalUpdate)
        {
            Count = count;
            SelectionRect = selectionRect;
            ActiveMatchOrdinal = activeMatchOrdinal;
            FinalUpdate = finalUpdate;
        }
    }

    /// <summary>
    /// Carries the changed rectangle and the bitmap for an updated view image; both are assigned
    /// after construction.
    /// </summary>
    [EditorBrowsable]
    public class ImageChangedEventArgs : EventArgs
    {
        public System.Windows.Int32Rect Rect { get; set; }

        public BitmapInfo BitmapInfo { get; set; }

        public ImageChangedEventArgs()
        {
        }
    }

    /// <summary>
    /// An immutable snapshot of the loading flag and of whether back and forward navigation are
    /// available.
    /// </summary>
    [EditorBrowsable]
    public sealed class LoadingStateChangedEventArgs : EventArgs
    {
        private readonly bool _isLoading;

        private readonly bool _canGoBack;

        private readonly bool _canGoForward;

        public LoadingStateChangedEventArgs(bool isLoading, bool canGoBack, bool canGoForward)
        {
            _isLoading = isLoading;
            _canGoBack = canGoBack;
            _canGoForward = canGoForward;
        }

        public bool Loading
        {
            get { return _isLoading; }
        }

        public bool CanGoBack
        {
            get { return _canGoBack; }
        }

        public bool CanGoForward
        {
            get { return _canGoForward; }
        }
    }

    /// <summary>
    /// The constructor is internal; Accelerated defaults to false.
    /// </summary>
    public class OSRRenderEventArgs
    {
        public bool Accelerated { get; private set; }

        internal OSRRenderEventArgs(bool accelerated = false)
        {
            this.Accelerated = accelerated;
        }
    }

    [EditorBrowsable]
    public sealed class StatusMessageEventArgs : EventArgs
    {
        private readonly string _value;

        public StatusMessageEventArgs(string value)
        {
            this._value = value;
        }

        public string Value
        {
            get { return _value; }
        }
    }

    [EditorBrowsable]
    public sealed class TitleChangedEventArgs : EventArgs
    {
        private readonly string _title;

        public TitleChangedEventArgs(string title)
        {
            // Null and empty titles both become the empty string, so Title is never null.
            _title = string.IsNullOrEmpty(title) ? string.Empty : title;
        }

        public string Title
        {
            get { return _title; }
        }
    }

    [EditorBrowsable]
    public sealed class FaviconChangedEventArgs : EventArgs
    {
        private readonly string[] _favicons;

        /// <summary>
        /// Keeps the caller's array itself, so later changes to it show through Favicons; a null
        /// array stays null.
        /// </summary>
        public FaviconChangedEventArgs(string[] favicons)
        {
            _favicons = favicons;
        }

        public string[] Favicons
        {
            get { return _favicons; }
        }
    }

    /// <summary>
    /// Handlers set Handled to mark the click as processed.
    /// </summary>
    [EditorBrowsable]
    public class DragableAreaClickEventArgs : EventArgs
    {
        public DragableAreaClickEventArgs()
        {
        }

        public bool Handled { get; set; }
    }

    // Plain public fields describing one frame load: the frame, the URL, whether it is the main
    // frame, and the error details.
    [EditorBrowsable]
#pragma warning disable 3009
    public class NewLoadingEventArgs : EventArgs
    {
        public string FrameId;
        public string Url;
        public bool IsMainFrame;
        public int ErrorCode;
        public bool IsErrorPage;
        public String errorText;

    }
#pragma warning restore 3009
    [EditorBrowsable]
    public class NewUrlEventArgs : EventArgs
    {
        public String Url;

    }
    /// <summary>
    /// Describes a script-to-host call by object, function, arguments and object id; outside this
    /// library, only Handled can be set.
    /// </summary>
    [EditorBrowsable]
    public class JavascriptCallbackInfo
    {
        public string ObjectName { get; internal set; }

        public string FunctionName { get; internal set; }

        public object[] Parameters { get; internal set; }

        public string OdkObjectId { get; internal set; }

        public bool Handled { get; set; }

    }
}
