using Xilium.CefGlue;

namespace IxneVia.Client.Core.ViewModels.Browser
{
    /// <summary>
    /// The failed load a browser tab shows an error page for, by its CEF error code.
    /// </summary>
    public class BrowserTabErrorStateViewModel
    {
        public BrowserTabErrorStateViewModel(CefErrorCode i_Code, string i_Url)
        {
            Code = i_Code;
            Url = i_Url;
        }

        public CefErrorCode Code { get; }

        public string Url { get; }
    }
}
