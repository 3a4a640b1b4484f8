using IxneVia.Client.BL.Managers;

namespace IxneVia.Client.BL
{
    public partial class LoginSession
    {
        /// <summary>
        /// The key/value settings kept in the local database: the settings manager's store, as a
        /// second one on the same database would write over what the other wrote.
        /// </summary>
        public GenericSettingManager NewSettingManager { get; private set; }

        partial void createLocalSettingsDatabase()
        {
            NewSettingManager = (GenericSettingManager)SettingsManager.GenericSettings;
        }
    }
}
