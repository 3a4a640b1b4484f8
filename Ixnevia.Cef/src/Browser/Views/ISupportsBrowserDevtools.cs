namespace Ixnevia.Cef.Browser.Views
{
    /// <summary>A browser control that can open the developer tools of its page itself.</summary>
    public interface ISupportsBrowserDevtools
    {
        void OpenDevToolsWindow(string inspectUrl, bool asWindow, bool oldStyle);
    }
}
