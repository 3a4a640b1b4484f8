/*
 * Extension settings that raise property change notifications: lists of installed and unpacked
 * ODKv2 extensions with the last path used for each, window properties looked up by extension ID
 * and window name or for a whole extension, and email hashes stored per extension ID. Setting or
 * deleting window properties and setting email hashes each return a bool result.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using IxneVia.BL.Interfaces.Settings.Extensions;
using IxneVia.Client.BL.ODKAdapters;

namespace IxneVia.BL.Interfaces.Settings
{
    public interface IExtensionSettings : INotifyPropertyChanged
    {
        List<ODKv2ExtensionSettings> Installed { get; set; }

        List<ODKv2UnpackedExtensionSettings> InstalledUnpackedExtensions { get; set; }
        string LastUnpackedPackagesPath { get; set; }

        string LastInstalledPackagesPath { get; set; }

        WindowsPropertiesSettings GetExtensionWindowProperties(string extensionID, string windowName);
        Dictionary<string, WindowsPropertiesSettings> GetExtensionWindowsProperties(string extensionID);

        bool SetExtensionWindowProperties(string extensionID, string windowName, WindowsPropertiesSettings properties);
        bool DeleteExtensionWindowProperties(string extensionID, string windowName);
        bool DeleteExtensionWindowsProperties(string extensionID);

        bool SetExtensionEmailHashes(string extensionId, EmailHashes emailHashes);
        EmailHashes GetExtensionEmailHashes(string extensionId);
    }
}
