using System;
using System.Collections.Generic;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Extensions;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.Core.Managers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IxneVia.Client.Core.ODKv2
{
    /// <summary>
    /// "ixnevia.extensions": the app itself (current), its files (io), and the launch of apps.
    /// A page of no app gets it on its own, without current and io.
    /// </summary>
    public class IxneviaExtensions : ODKv2APILocalHelper, ODKv2API.IIxneviaExtensions
    {
        /// <summary>
        /// The app's data with a success flag, as one object.
        /// </summary>
        public class ExtensionDataWithSuccess
        {
            public ExtensionDataWithSuccess(ExtensionData i_Data)
            {
                if (i_Data == null)
                    return;
                foreach (KeyValuePair<string, JToken> field in JObject.FromObject(i_Data))
                    Fields[field.Key] = field.Value;
            }

            [JsonProperty("success")]
            public bool Success { get; set; }

            [JsonExtensionData]
            public IDictionary<string, JToken> Fields { get; } = new Dictionary<string, JToken>();
        }

        private readonly IxneviaCurrentExtension m_Current;
        private readonly IxneviaExtensionsIO m_IO;

        public IxneviaExtensions(IWebBrowser i_BrowserView, IExtension i_Extension)
            : this(i_BrowserView, i_Extension, null, null)
        {
        }

        public IxneviaExtensions(IWebBrowser i_BrowserView, IExtension i_Extension, ODKv2APILocalHelper parent, string propertyName)
            : base(i_BrowserView, i_Extension, parent, propertyName)
        {
            if (i_Extension == null)
                return;
            m_Current = new IxneviaCurrentExtension(i_BrowserView, i_Extension, this, "current");
            m_IO = new IxneviaExtensionsIO(i_BrowserView, i_Extension, this);
        }

        protected override string Name => "IxneviaExtensions";

        public ODKv2API.IIxneviaCurrentExtension current => m_Current;

        public ODKv2API.IIxneviaExtensionsIO io => m_IO;

        public void launch(string i_UID, object i_Parameter = null)
        {
            global::IxneVia.Client.Core.ODKv2.Extension.Launch(i_UID, new LaunchAppParameters { Origin = LaunchAppParameters.OriginCaller.ODK, Parameter = i_Parameter });
        }

        /// <summary>
        /// Closes the app and launches it again once all its windows are closed.
        /// </summary>
        public void relaunch()
        {
            Relaunch(Extension?.UID);
        }

        internal static void Relaunch(string uid)
        {
            ODKv2ExtensionManager manager = AppCenter.Instance?.ExtensionManager;
            if (manager == null || uid == null)
                return;

            EventHandler<ExtensionWebAppClosedEventArgs> onClosed = null;
            onClosed = (sender, args) =>
            {
                if (args.UID != uid)
                    return;
                manager.WebAppClosed -= onClosed;
                RunOnGUI.RunGUIAsyncWithError(() => global::IxneVia.Client.Core.ODKv2.Extension.Launch(uid, new LaunchAppParameters { Origin = LaunchAppParameters.OriginCaller.Relaunch }));
            };
            manager.WebAppClosed += onClosed;
            RunOnGUI.RunGUIAsyncWithError(() => manager.CloseExtension(uid));
        }

        /// <summary>
        /// A copy of the app's data as pages get it.
        /// </summary>
        public static ExtensionDataInternal convertExtension(ExtensionData i_Data, ExtensionWebApp i_WebApp)
        {
            if (i_Data == null)
                return null;

            return new ExtensionDataInternal
            {
                IsEnabled = i_Data.IsEnabled,
                IsUnpacked = i_Data.IsUnpacked,
                ManifestVersion = i_Data.ManifestVersion,
                Metadata = i_Data.Metadata,
                PathOnDisk = i_Data.PathOnDisk,
                Type = i_Data.Type,
                UID = i_Data.UID,
                LoadError = i_Data.LoadError,
            };
        }

        public override void Dispose()
        {
            m_Current?.Dispose();
            m_IO?.Dispose();
            base.Dispose();
        }
    }
}
