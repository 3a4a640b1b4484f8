/*
 * Per-host resource handler; Open returns a bool and can set the response stream, length or
 * redirect URL through ref parameters.
 */
using System.IO;
using Xilium.CefGlue;

namespace IxneVia.Client.Core.Web.CEF.Handlers.IxneviaResourceHandlers
{
    public interface IIxneviaResourceHandler
    {
        string Host { get; }
        bool Open(IxneviaCefResourceHandler resourceHandler, CefRequest request, System.Uri url, ref Stream responseStream, ref long responseLength, ref string redirectUrl);
    }
}
