/*
 * Declares reading a settings container by category and writing one back with a result.
 */
using IxneVia.BL.Interfaces.Settings;
using IxneVia.Client.BL.Managers.NewSettings;

namespace IxneVia.Client.BL.Managers.Core
{
    public interface ISettingsService
    {
        SettingsContainer Get(Category category);
        SettingsSetResult Set(SettingsContainer settings);
    }
}
