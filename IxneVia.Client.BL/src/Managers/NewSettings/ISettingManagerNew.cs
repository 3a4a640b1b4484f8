using IxneVia.BL.Interfaces.Settings;
using IxneVia.Client.BL.Managers.NewSettings;

namespace IxneVia.Client.BL.Managers.NewSettings
{
    /// <summary>
    /// Gets and sets settings either by typed category or by a category key string.
    /// </summary>
    public interface ISettingManagerNew
    {
        SettingsContainer Get(Category category);
        SettingsSetResult Set(SettingsContainer settings);
        IExtensionSettings Extensions { get; }

        /// <summary>
        /// Get a dynamic settings by name category
        /// </summary>
        DynamicSettings GetByName(string categoryKey);

        /// <summary>
        /// Sets a dynamic settings by name category
        /// </summary>
        SettingsSetResult SetByName(string categoryKey, DynamicSettings settings);
    }
}
