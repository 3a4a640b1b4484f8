using IxneVia.Client.BL.Framework.Settings;

namespace IxneVia.Client.BL.Managers
{
    /// <summary>The partner the client was installed for, as the installer recorded it.</summary>
    public partial class SettingsManager
    {
        /// <summary>The partner the installer recorded (SettingsBL), 0 for none.</summary>
        public int PartnerIdObscuredByCalnetra => SettingsBL.StaticGeneral.Partner_ID.Value;

        public int PartnerIdObscuredByOverewolf => PartnerIdObscuredByCalnetra;
    }
}
