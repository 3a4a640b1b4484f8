using System.Windows.Threading;

namespace IxneVia.Client.BL.Framework.Settings
{
    public partial class SettingsBL
    {
        public static SettingsPageHotKeys StaticHotKeys { get { return Instance.HotKeys; } }

        public SettingsPageHotKeys HotKeys { get; private set; }

        partial void loadHotKeys(Dispatcher i_Dispatcher)
        {
            HotKeys = load(new SettingsPageHotKeys(i_Dispatcher, this));
        }
    }
}
