namespace IxneVia.BL.Interfaces.Settings
{
    /// <summary>
    /// The capture settings category (key "capture").
    /// </summary>
    public class CaptureSettings : SettingsContainer
    {
        public CaptureSettings() : base(Category.Capture)
        {
        }

        public override bool Validate()
        {
            return true;
        }
    }
}
