using Ixnevia.Cef.Browser.Views;
using Ixnevia.Extensions;
using IxneVia.Client.BL;

namespace IxneVia.Client.Core.ODKv2
{
    /// <summary>
    /// The API of the client's own apps ("IxneviaInternal"): games settings, files, performance,
    /// the user's profile and the client's settings.
    /// </summary>
    public class IxneviaInternalApi : ODKv2APILocalHelper
    {
        public IxneviaInternalApi(IWebBrowser i_BrowserView, Extension i_Extension, IExtensionDataService i_ExtensionDataService, IExtensionsService i_ExtensionsService)
            : base(i_BrowserView, i_Extension)
        {
            ExtensionDataService = i_ExtensionDataService;
            ExtensionsService = i_ExtensionsService;
            gamesSettings = new IxneviaInternalGamesSettings(i_BrowserView, i_Extension, this);
            m_IO = new IxneviaInternalIO(i_BrowserView, i_Extension, this);
            perf = new IxneviaInternalPerformance(i_BrowserView, i_Extension, this);
            profile = new IxneviaInternalProfile(i_BrowserView, i_Extension, this, LoginSession.Instance.NewLoginService);
            settings = new IxneviaInternalSettings(i_BrowserView, i_Extension, this);
        }

        protected override string Name => "IxneviaInternal";

        private readonly IxneviaInternalIO m_IO;

        public IExtensionDataService ExtensionDataService { get; }
        public IExtensionsService ExtensionsService { get; }

        public IxneviaInternalGamesSettings gamesSettings { get; }
        public ODKv2API.Internal.IIxneviaInternalIO io => m_IO;
        public IxneviaInternalPerformance perf { get; }
        public IxneviaInternalProfile profile { get; }
        public IxneviaInternalSettings settings { get; }

        public override void Dispose()
        {
            gamesSettings.Dispose();
            m_IO.Dispose();
            perf.Dispose();
            profile.Dispose();
            settings.Dispose();
            base.Dispose();
        }
    }

    /// <summary>
    /// "IxneviaInternal.settings": the apps', hotkeys' and privacy settings of the client.
    /// </summary>
    public class IxneviaInternalSettings : ODKv2APILocalHelper
    {
        public IxneviaInternalSettings(IWebBrowser i_BrowserView, IExtension i_Extension, ODKv2APILocalHelper parent)
            : base(i_BrowserView, i_Extension, parent)
        {
            extensions = new global::ODKv2.Internal.IxneviaInternalSettingsExtensions(i_BrowserView, i_Extension, this);
            hotkeys = new global::ODKv2.Internal.IxneviaInternalSettingsHotkeys(i_BrowserView, i_Extension, this);
            privacy = new global::ODKv2.Internal.IxneviaInternalSettingsPrivacy(i_BrowserView, i_Extension, this);
        }

        protected override string Name => "settings";

        public global::ODKv2.Internal.IxneviaInternalSettingsExtensions extensions { get; }
        public global::ODKv2.Internal.IxneviaInternalSettingsHotkeys hotkeys { get; }
        public global::ODKv2.Internal.IxneviaInternalSettingsPrivacy privacy { get; }

        public override void Dispose()
        {
            extensions.Dispose();
            hotkeys.Dispose();
            privacy.Dispose();
            base.Dispose();
        }
    }
}
