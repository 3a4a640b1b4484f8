namespace IxneVia.BL.Interfaces.Settings
{
    /// <summary>
    /// The general settings category (key "general").
    /// </summary>
    public class GeneralSettings : SettingsContainer
    {
        public GeneralSettings() : base(Category.General)
        {
        }

        public override bool Validate()
        {
            return true;
        }
    }
}
