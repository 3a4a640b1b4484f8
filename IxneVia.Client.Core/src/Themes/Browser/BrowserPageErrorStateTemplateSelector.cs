/*
 * Maps a browser tab's CEF error code to one of five page error templates. The code is cast to int
 * and placed in a hundred-wide negative band: general, connection and SSL, certificate, or HTTP.
 * Within a band, a short list of specific codes can pick a more precise template. Any code outside
 * 0 to -399 gets UnexpectedTemplate.
 */
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.ViewModels.Browser;
using System.Windows;
using System.Windows.Controls;

namespace IxneVia.Client.Core.Themes.Browser
{
    public class BrowserPageErrorStateTemplateSelector : DataTemplateSelector
    {
        #region Constants

		private static readonly ILogger s_Logger = LogHelper.GetLogger();
        #endregion

        #region PropertiesTemplates

        public DataTemplate UnexpectedTemplate { get; set; } 
        public DataTemplate SiteUnreachableTemplate { get; set; }
        public DataTemplate PageIsntWorkingTemplate { get; set; }
        public DataTemplate NoInternetTemplate { get; set; }        
        public DataTemplate NotSecureTemplate { get; set; }

		#endregion
		#region Methods

		public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A null item yields no template at all, rather than UnexpectedTemplate.
            if (item == null)
            {
                return null;
            }

            var detailed_error_code = (item as BrowserTabErrorStateViewModel).Code;
            
            // The comparisons below use the plain integer value with inclusive bounds, so -100
            // belongs to the connection band and -99 to the general one.
            var possible_problem_bitmask = (int)detailed_error_code;

            //  0 to -99 are general errors
            if (possible_problem_bitmask <= 0 && possible_problem_bitmask >= -99)
            {
                // Listed general failures such as timeouts or denied access are shown as an
                // unreachable site. Other codes in this band, including zero, fall through to
                // UnexpectedTemplate.
                if (new System.Collections.Generic.List<Xilium.CefGlue.CefErrorCode>()
                {
                    Xilium.CefGlue.CefErrorCode.Failed,
                    Xilium.CefGlue.CefErrorCode.InvalidArgument,
                    Xilium.CefGlue.CefErrorCode.FileNotFound,
                    Xilium.CefGlue.CefErrorCode.TimedOut,
                    Xilium.CefGlue.CefErrorCode.AccessDenied,
                }.Contains(detailed_error_code))
                {
                    return SiteUnreachableTemplate;
                }
                return UnexpectedTemplate;
            }

            //  -100 to -199 are connection and SSL errors
            if (possible_problem_bitmask <= -100 && possible_problem_bitmask >= -199)
            {
                // Disconnection is tested before the SSL list, so it always gets the no-internet
                // page. Any other code in this band that is not on the SSL list, such as -150,
                // ends up as SiteUnreachable.
                if (detailed_error_code == Xilium.CefGlue.CefErrorCode.InternetDisconnected)
                {
                    return NoInternetTemplate;
                }
                else if (new System.Collections.Generic.List<Xilium.CefGlue.CefErrorCode>()
                {
                    // SSL failures; the rest will count as SiteUnreachable
                    Xilium.CefGlue.CefErrorCode.SslProtocolError,
                    Xilium.CefGlue.CefErrorCode.SslClientAuthCertNeeded,
                    Xilium.CefGlue.CefErrorCode.NoSslVersionsEnabled,
                    Xilium.CefGlue.CefErrorCode.SslVersionOrCipherMismatch,
                    Xilium.CefGlue.CefErrorCode.SslRenegotiationRequested,
                }.Contains(detailed_error_code))
                {
                    return NotSecureTemplate;
                }
                return SiteUnreachableTemplate;
            }
            //  -200 to -299 are certificate errors
            if (possible_problem_bitmask <= -200 && possible_problem_bitmask >= -299)
            {
                // Every code in the certificate band shows the not-secure page, and a warning is
                // logged each time.
                s_Logger.LogWarning("Getting browser page error template for certificate related error");
                return NotSecureTemplate;
            }
            //  -300 to -399 are HTTP errors, regarded as "Site Unreachable" unless listed
            if (possible_problem_bitmask <= -300 && possible_problem_bitmask >= -399)
            {
                // Only redirect loops and empty responses get PageIsntWorking; every other code in
                // the HTTP band is shown as unreachable.
                if (new System.Collections.Generic.List<Xilium.CefGlue.CefErrorCode>()
                {
                    Xilium.CefGlue.CefErrorCode.TooManyRedirects,
                    Xilium.CefGlue.CefErrorCode.EmptyResponse,
                }.Contains(detailed_error_code))
                {
                    return PageIsntWorkingTemplate;
                }
                return SiteUnreachableTemplate;
            }
            // Positive codes and codes below -399 land here.
            return UnexpectedTemplate;
        }

		#endregion
	}
}
