using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.ObjectModel;

namespace IxneVia.Client.Core.ViewModels
{
    public partial class WindowsManager
    {
        /// <summary>
        /// The client's own hotkeys (the hotkeys settings page) by name, as the windows and
        /// notifications show them.
        /// </summary>
        public BOCDictionary<IxneviaHotKey> IxneviaDefaultHotkeys
        {
            get { return new BOCDictionary<IxneviaHotKey>(SettingsBL.StaticHotKeys.HotKeys.Value); }
        }
    }
}
