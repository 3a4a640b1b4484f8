using System;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Extensions;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core.ODKv2
{
    /// <summary>
    /// The app the client's packages page (ixnevia://packages) runs as: it has no package of its
    /// own, only an id ("IxneviaPackages", as in its window id), a name and the client as its
    /// author, which gives the page the internal APIs. Its one window is the packages window;
    /// it runs while that window is open.
    /// </summary>
    internal class PackagesPageHostDummy : Extension
    {
        public const string kUID = "IxneviaPackages";

        private IODKWindow m_Window;

        public PackagesPageHostDummy()
            : base(new ExtensionData
            {
                UID = kUID,
                Type = ExtensionType.App,
                BasicMetadata = new ExtensionBasicMetadata { Name = "Ixnevia Packages", Author = "Ixnevia", Version = new Version(1, 0) },
            })
        {
        }

        /// <summary>
        /// The packages page opened in a browser tab, whose container made it; it has no window.
        /// </summary>
        public PackagesPageHostDummy(IWebBrowser i_Browser, IxneviaApiContainer i_Api)
            : this()
        {
        }

        /// <summary>
        /// The packages window (its APIs in the given container); the app stops running when the
        /// window closes.
        /// </summary>
        public void Init(IODKWindow i_Window, IxneviaApiContainer i_Api)
        {
            m_Window = i_Window;
            m_Window.Closed += (sender, e) => m_Window = null;
        }

        public override bool IsRunning => m_Window != null;

        internal override bool IsVisible => m_Window?.IsVisible == true;

        public override void Close()
        {
            m_Window?.CloseWindow();
        }
    }
}
