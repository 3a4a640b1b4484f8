// Stand-in for the Chromium renderer binding (Xilium.CefGlue): requests, responses, resource handlers
// and callbacks. Requests and responses keep their fields and headers in memory; a resource handler
// answers a navigation's request as the network stack asks it (open, headers, then the body).
using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;

namespace Xilium.CefGlue
{
    public sealed class CefUrlParts
    {
        public string Spec { get; set; }
        public string Scheme { get; set; }
        public string Host { get; set; }
        public string Path { get; set; }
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
        public string ReferrerURL { get; private set; }
        public string ReferrerPolicy { get; private set; }

        public NameValueCollection GetHeaderMap() => new NameValueCollection(_headers);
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
        public CefErrorCode Error { get; set; }

        public NameValueCollection GetHeaderMap() => new NameValueCollection(_headers);
        public void SetHeaderMap(NameValueCollection headers) => _headers = new NameValueCollection(headers ?? new NameValueCollection());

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

        public void Continue() => _continue?.Invoke();
        public void Cancel() => _cancel?.Invoke();
        public void Dispose() { }
    }

    public class CefResourceReadCallback : IDisposable
    {
        public void Dispose() { }
    }

    public class CefResourceSkipCallback : IDisposable
    {
        public void Dispose() { }
    }

    public class CefMediaAccessCallback : IDisposable
    {
        public void Continue(CefMediaAccessPermissionTypes allowedPermissions) { }
        public void Cancel() { }
        public void Dispose() { }
    }

    public class CefPermissionPromptCallback : IDisposable
    {
        public void Continue(CefPermissionRequestResult result) { }
        public void Dispose() { }
    }

    public class CefDownloadItemCallback : IDisposable
    {
        public void Cancel() { }
        public void Dispose() { }
    }

    public sealed class CefDragData : IDisposable
    {
        public static CefDragData Create() => new CefDragData();
        public void Dispose() { }
    }

    /// <summary>Serves one request: the response headers, then the body in chunks.</summary>
    public abstract class CefResourceHandler : CefRefCounted
    {
        protected CefResourceHandler() { }

        protected virtual bool Open(CefRequest request, out bool handleRequest, CefCallback callback)
        {
            handleRequest = false;
            return false;
        }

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

        /// <summary>Answers the request: its response, and the body read to its end unless the response failed or redirects.</summary>
        internal CefResponse Respond(CefRequest request, out string redirectUrl)
        {
            var response = CefResponse.Create();
            redirectUrl = null;
            if (!Open(request, out _, new CefCallback()))
            {
                response.Error = CefErrorCode.Aborted;
                return response;
            }
            GetResponseHeaders(response, out _, out redirectUrl);
            if (response.Error != CefErrorCode.None || !string.IsNullOrEmpty(redirectUrl))
                return response;
            const int kChunk = 65536;
            IntPtr buffer = Marshal.AllocHGlobal(kChunk);
            try
            {
                while (Read(buffer, kChunk, out int read, new CefResourceReadCallback()) && read > 0) { }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            return response;
        }
    }

    public abstract class CefSchemeHandlerFactory : CefRefCounted
    {
        protected abstract CefResourceHandler Create(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request);

        internal CefResourceHandler InvokeCreate(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request)
            => Create(browser, frame, schemeName, request);
    }

    public abstract class CefCookieAccessFilter : CefRefCounted
    {
    }
}
