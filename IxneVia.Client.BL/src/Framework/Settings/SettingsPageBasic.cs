/*
 * A settings page with a single string setting named AnalyticsParameters. The dispatcher and app
 * settings given to the constructor go straight to the base SettingsPage.
 */
using System.Windows.Threading;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.Client.BL.Framework.Settings
{
    public class SettingsPageBasic : SettingsPage
    {
        private SettingsProperty<string> m_AnalyticsParameters = new SettingsProperty<string>("");

        public SettingsPageBasic(Dispatcher i_Dispatcher, AppSettingsBase i_AppSettingsBase)
            : base(i_Dispatcher, i_AppSettingsBase)
        {
        }

        public SettingsProperty<string> AnalyticsParameters
        {
            get { return m_AnalyticsParameters; }
        }
    }
}
