/*
 * Contract for a disposable per-extension logger that tracks browser views, gives each view's log
 * path, records console errors, and has a limit on rollback files.
 */
using global::Ixnevia.Cef.Browser.Views;
using System;

namespace IxneVia.Client.Core.ODKv2.Extensions.Logger
{
    interface IExtensionLogger :
        IDisposable
    {
        string AppName { get; }
        string UID { get; }
        int MaxRollbackFiles { get; }
        void AddView(IWebBrowser view);
        void RemoveView(IWebBrowser view);
        string GetLogPath(IWebBrowser view);
        void TrackError(IWebBrowser view, ConsolMessageEventArgs info, string path, string logMessage);
    }
}
