// Stand-in for the Chromium renderer binding (Xilium.CefGlue): requests, responses, resource handlers
// and callbacks. Requests and responses keep their fields and headers in memory; no network stack
// stands behind them.
using System;
using System.Collections.Specialized;

namespace Xilium.CefGlue
{
    public sealed class CefUrlParts
    {
        public string Spec { get; set; }
        public string Scheme { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Host { get; set; }
        public string Port { get; set; }
        public string Origin { get; set; }
        public string Path { get; set; }
        public string Query { get; set; }
        public string Fragment { get; set; }
    }

    public sealed class CefRequest : IDisposable
    {
        private static ulong s_NextId;
        private NameValueCollection _headers = new NameValueCollection();

        private CefRequest() { Identifier = ++s_NextId; }

        public static CefRequest Create() => new CefRequest();

        public ulong Identifier { get; }
        public string Url { get; set; }
        public string Method { get; set; } = "GET";
        public CefResourceType ResourceType { get; set; }
        public CefTransitionType TransitionType { get; set; }
        public string ReferrerURL { get; private set; }
        public string ReferrerPolicy { get; private set; }
        public bool IsReadOnly => false;

        public NameValueCollection GetHeaderMap() => new NameValueCollection(_headers);
        public void SetHeaderMap(NameValueCollection headers) => _headers = new NameValueCollection(headers ?? new NameValueCollection());
        public string GetHeaderByName(string name) => _headers[name];
        public void SetHeaderByName(string name, string value, bool overwrite)
        {
            if (overwrite || _headers[name] == null) _headers[name] = value;
        }

        public void SetReferrer(string referrerUrl, string policy)
        {
            ReferrerURL = referrerUrl;
            ReferrerPolicy = policy;
        }

        public void Dispose() { }
    }

    public sealed class CefResponse : IDisposable
    {
        private NameValueCollection _headers = new NameValueCollection();

        public static CefResponse Create() => new CefResponse();

        public int Status { get; set; }
        public string StatusText { get; set; }
        public string MimeType { get; set; }
        public string Charset { get; set; }
        public CefErrorCode Error { get; set; }
        public string Url { get; set; }

        public NameValueCollection GetHeaderMap() => new NameValueCollection(_headers);
        public void SetHeaderMap(NameValueCollection headers) => _headers = new NameValueCollection(headers ?? new NameValueCollection());
        public string GetHeaderByName(string name) => _headers[name];
        public void SetHeaderByName(string name, string value, bool overwrite)
        {
            if (overwrite || _headers[name] == null) _headers[name] = value;
        }

        public void Dispose() { }
    }

    /// <summary>A callback that resumes or cancels an asynchronous step.</summary>
    public class CefCallback : IDisposable
    {
        private readonly Action _continue;
        private readonly Action _cancel;

        public CefCallback(Action onContinue = null, Action onCancel = null)
        {
            _continue = onContinue;
            _cancel = onCancel;
        }

        public bool Continued { get; private set; }
        public bool Cancelled { get; private set; }

        public void Continue() { Continued = true; _continue?.Invoke(); }
        public void Cancel() { Cancelled = true; _cancel?.Invoke(); }
        public void Dispose() { }
    }

    public class CefResourceReadCallback : IDisposable
    {
        public void Continue(int bytesRead) { }
        public void Dispose() { }
    }

    public class CefResourceSkipCallback : IDisposable
    {
        public void Continue(long bytesSkipped) { }
        public void Dispose() { }
    }

    public class CefMediaAccessCallback : IDisposable
    {
        public CefMediaAccessPermissionTypes? Allowed { get; private set; }
        public void Continue(CefMediaAccessPermissionTypes allowedPermissions) => Allowed = allowedPermissions;
        public void Cancel() => Allowed = CefMediaAccessPermissionTypes.None;
        public void Dispose() { }
    }

    public class CefPermissionPromptCallback : IDisposable
    {
        public CefPermissionRequestResult? Result { get; private set; }
        public void Continue(CefPermissionRequestResult result) => Result = result;
        public void Dispose() { }
    }

    public class CefDownloadItemCallback : IDisposable
    {
        public void Cancel() { }
        public void Pause() { }
        public void Resume() { }
        public void Dispose() { }
    }

    public sealed class CefDragData : IDisposable
    {
        public static CefDragData Create() => new CefDragData();
        public bool IsLink { get; set; }
        public bool IsFragment { get; set; }
        public bool IsFile { get; set; }
        public string LinkUrl { get; set; }
        public string FragmentText { get; set; }
        public string FileName { get; set; }
        public CefDragData Clone() => (CefDragData)MemberwiseClone();
        public void Dispose() { }
    }

    /// <summary>Serves one request: the response headers, then the body in chunks.</summary>
    public abstract class CefResourceHandler : CefRefCounted
    {
        protected CefResourceHandler() { }

        protected virtual bool Open(CefRequest request, out bool handleRequest, CefCallback callback)
        {
            handleRequest = false;
            return ProcessRequest(request, callback);
        }

        protected virtual bool ProcessRequest(CefRequest request, CefCallback callback) => false;

        protected abstract void GetResponseHeaders(CefResponse response, out long responseLength, out string redirectUrl);

        protected virtual bool Skip(long bytesToSkip, out long bytesSkipped, CefResourceSkipCallback callback)
        {
            bytesSkipped = -2;
            return false;
        }

        protected virtual bool Read(IntPtr dataOut, int bytesToRead, out int bytesRead, CefResourceReadCallback callback)
        {
            bytesRead = 0;
            return false;
        }

        protected abstract void Cancel();
    }

    public abstract class CefSchemeHandlerFactory : CefRefCounted
    {
        protected abstract CefResourceHandler Create(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request);

        internal CefResourceHandler InvokeCreate(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request)
            => Create(browser, frame, schemeName, request);
    }

    public abstract class CefCookieAccessFilter : CefRefCounted
    {
        protected virtual bool CanSendCookie(CefBrowser browser, CefFrame frame, CefRequest request, CefCookie cookie) => true;
        protected virtual bool CanSaveCookie(CefBrowser browser, CefFrame frame, CefRequest request, CefResponse response, CefCookie cookie) => true;
    }
}
