using IxneVia.Client.BL.Managers;

namespace IxneVia.Client.BL
{
    public partial class LoginSession
    {
        /// <summary>The key/value settings kept in the local database.</summary>
        public GenericSettingManager NewSettingManager { get; private set; }

        partial void createLocalSettingsDatabase()
        {
            NewSettingManager = new GenericSettingManager();
        }
    }
}
