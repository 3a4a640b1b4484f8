using System.Windows.Threading;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.Client.BL.Framework.Settings
{
    /// <summary>
    /// The client's settings pages, one XML file each in the settings folder. Created and loaded on
    /// first use; the thread of that first use is the pages' binding dispatcher.
    /// </summary>
    public partial class SettingsBL : AppSettingsBase
    {
        private static readonly object s_Lock = new object();
        private static SettingsBL s_Instance;

        public static SettingsBL Instance
        {
            get
            {
                lock (s_Lock)
                {
                    if (s_Instance == null)
                    {
                        s_Instance = new SettingsBL(Dispatcher.CurrentDispatcher, SettingsManager.IxneviaSettingsFolder);
                    }
                    return s_Instance;
                }
            }
        }

        public static SettingsPageGeneral StaticGeneral { get { return Instance.General; } }
        public static SettingsPageAccounts StaticAccounts { get { return Instance.Accounts; } }
        public static SettingsPageBasic StaticBasic { get { return Instance.Basic; } }
        public static SettingsPageGuidanceLayer StaticGuidanceLayer { get { return Instance.GuidanceLayer; } }
        public static SettingsPageODK StaticODK { get { return Instance.ODK; } }
        public static SettingsPageStats StaticStats { get { return Instance.Stats; } }
        public static SettingsPageTC StaticTC { get { return Instance.TC; } }
        public static SettingsPageTesting StaticTesting { get { return Instance.Testing; } }
        public static SettingsPageBrowserHistory StaticSettingsPageBrowserHistory { get { return Instance.BrowserHistory; } }
        public static SettingsPageBrowserPlaces StaticSettingsPageBrowserPlaces { get { return Instance.BrowserPlaces; } }

        public SettingsPageGeneral General { get; private set; }
        public SettingsPageAccounts Accounts { get; private set; }
        public SettingsPageBasic Basic { get; private set; }
        public SettingsPageGuidanceLayer GuidanceLayer { get; private set; }
        public SettingsPageMedia Media { get; private set; }
        public SettingsPageODK ODK { get; private set; }
        public SettingsPageStats Stats { get; private set; }
        public SettingsPageTC TC { get; private set; }
        public SettingsPageTesting Testing { get; private set; }
        public SettingsPageBrowserHistory BrowserHistory { get; private set; }
        public SettingsPageBrowserPlaces BrowserPlaces { get; private set; }

        private SettingsBL(Dispatcher i_Dispatcher, string i_SettingsFolder)
            : base(i_SettingsFolder)
        {
            General = load(new SettingsPageGeneral(i_Dispatcher, this));
            Accounts = load(new SettingsPageAccounts(i_Dispatcher, this));
            Basic = load(new SettingsPageBasic(i_Dispatcher, this));
            loadCache(i_Dispatcher);
            GuidanceLayer = load(new SettingsPageGuidanceLayer(i_Dispatcher, this));
            loadHotKeys(i_Dispatcher);
            Media = load(new SettingsPageMedia(i_Dispatcher, this));
            ODK = load(new SettingsPageODK(i_Dispatcher, this));
            Stats = load(new SettingsPageStats(i_Dispatcher, this));
            TC = load(new SettingsPageTC(i_Dispatcher, this));
            Testing = load(new SettingsPageTesting(i_Dispatcher, this));
            BrowserHistory = load(new SettingsPageBrowserHistory(i_Dispatcher, this));
            BrowserPlaces = load(new SettingsPageBrowserPlaces(i_Dispatcher, this));
        }

        // The cache page (SettingsBL.Cache.cs) and the hot-keys page (SettingsBL.HotKeys.cs) stand
        // in their own files.
        partial void loadCache(Dispatcher i_Dispatcher);
        partial void loadHotKeys(Dispatcher i_Dispatcher);

        private T load<T>(T i_Page) where T : SettingsPageBase
        {
            LoadPageSync(i_Page);
            return i_Page;
        }
    }
}
