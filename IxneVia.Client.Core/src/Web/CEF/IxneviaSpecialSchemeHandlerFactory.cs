/*
 * Registers one shared factory for the steam, mailto and webcal schemes; each request gets a fresh
 * special handler without any check on the requesting frame.
 */
namespace IxneVia.Client.Core.Web.CEF
{
    using System.Collections.Generic;
    using Xilium.CefGlue;

    internal class IxneviaSpecialSchemeHandlerFactory : CefSchemeHandlerFactory
    {
        private static HashSet<string> _schemes = new HashSet<string>()
        {
            "steam","mailto","webcal"
        };

        public static void RegisterSpecialSchemes()
        {
            var i_Factory = new IxneviaSpecialSchemeHandlerFactory();

            foreach (var i_Scheme in _schemes)
            {
                // A null domain name registers the factory for every domain of the scheme.
                CefRuntime.RegisterSchemeHandlerFactory(i_Scheme, null, i_Factory);
            }
        }

        protected override CefResourceHandler Create(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request)
        {
            // The CEF objects are disposed at once because the handler is built without them.
            browser.Dispose();
            frame?.Dispose();
            request.Dispose();
            return new IxneviaSpecialSchemeHandler();
        }
    }
}
