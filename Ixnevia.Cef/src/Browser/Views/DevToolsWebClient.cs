using Xilium.CefGlue;

namespace Ixnevia.Cef.Browser.Views
{
    /// <summary>The client of a developer-tools window: it needs none of the view handlers.</summary>
    public sealed class DevToolsWebClient : CefClient
    {
    }
}
