/*
 * Settings cache with two notifiable last-modified strings, one for each data file, plus an
 * asynchronous save.
 */
using IxneVia.BL.Interfaces.Framework.Settings;
using System;

namespace IxneVia.BL.Interfaces.Framework.Settings
{
    public interface ISettingsPageCache
	{
        NotifiableSettingsProperty<String> PackageDataFileLastModified { get; }
        NotifiableSettingsProperty<String> DisabledInjectionDataFileLastModified { get; }

        void SaveAsync();
	}
}
