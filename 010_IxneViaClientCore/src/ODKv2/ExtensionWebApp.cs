using System;
using System.Collections.Generic;
using Ixnevia.Extensions;
using Ixnevia.Cef.Browser.Views;
using IxneVia.BL.Interfaces.Games;
using IxneVia.BL.Interfaces.ODKv2.AppSettings;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.Core.ODKv2
{
    /// <summary>
    /// An app made of web pages: its windows, their browsers and the app's lifetime.
    /// </summary>
    public partial class ExtensionWebApp : Extension
    {
        internal static readonly ILogger s_Logger = LogHelper.GetLogger();

        public ExtensionWebApp(IExtensionsService service, object i_Unused, IExtensionData i_Data, bool i_DontRunInitializationCode = false, IGamesManagerService i_GamesManager = null)
            : base(service, i_Data)
        {
        }

        public override bool IsRunning => false;
        protected override bool IsVisible => false;
        public override void Close() { }
    }
}
