/*
 * Gives access to the generic settings manager through one property.
 */
namespace IxneVia.BL.Interfaces.Services
{
    public interface ISettingsService
    {
        IGenericSettingManager GenericSettings { get; }
    }
}
