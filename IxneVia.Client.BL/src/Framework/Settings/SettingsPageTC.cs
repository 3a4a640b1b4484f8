/*
 * Keeps per-game option records as one notifiable list property on a settings page that is built
 * from a dispatcher and the app settings object.
 */
using System.Collections.Generic;
using IxneVia.BL.Interfaces.Framework.Settings;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.Client.BL.Framework.Settings
{
    /// <summary>
    /// Settings page holding the per-game list of TC options, starting empty.
    /// </summary>
    public class SettingsPageTC : SettingsPage
    {
        /// <summary>
        /// It is set inline, so the getter never returns null.
        /// </summary>
        private NotifiableSettingsProperty<List<TCSettings>> m_TCSettings = new NotifiableSettingsProperty<List<TCSettings>>(new List<TCSettings>());
        /// <summary>
        /// Both arguments pass straight to the base page, and nothing here fills the list.
        /// </summary>
        public SettingsPageTC(System.Windows.Threading.Dispatcher i_Dispatcher, AppSettingsBase i_AppSettingsBase)
            : base(i_Dispatcher, i_AppSettingsBase)
        {
        }

        /// <summary>
        /// Each call returns the same property object, so all callers share one list.
        /// </summary>
        public NotifiableSettingsProperty<List<TCSettings>> TCSettings
        {
            get
            {
                return m_TCSettings;
            }
        }
    }

    /// <summary>
    /// Options for one game, keyed by GameClassId.
    /// </summary>
    public class TCSettings
    {
        public int GameClassId { get; set; }
        public bool AutoEnabled { get; set; }
        public bool SoundEnabled { get; set; }
        /// <summary>
        /// This stays null until assigned, since no default is set; AddInId behaves the same way.
        /// </summary>
        public string SelectedSkinName { get; set; }
        public bool HasInGameGuidanceBeenHandled { get; set; }
        public string AddInId { get; set; }
        public bool ShowJoystickNotification { get; set; }
    }
}
