using System.Windows.Threading;

namespace IxneVia.Client.BL.Framework.Settings
{
    public partial class SettingsBL
    {
        public static SettingsPageCache StaticCache { get { return Instance.Cache; } }

        public SettingsPageCache Cache { get; private set; }

        partial void loadCache(Dispatcher i_Dispatcher)
        {
            Cache = load(new SettingsPageCache(i_Dispatcher, this));
        }
    }
}
