/*
 * Holds the ODK-related settings of the application as NotifiableSettingsProperty values created
 * inline, so every value has its default before the constructor body runs. The constructor only
 * passes the dispatcher and the owning AppSettingsBase on to the SettingsPage base. Each list
 * starts as an empty list rather than null, the two path settings start at the user's Personal
 * folder, and the flag starts at false. All properties are getter-only, so the wrapper objects
 * themselves cannot be swapped out and callers work through each wrapper's contents.
 */
using System.Collections.Generic;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.BL.Interfaces.Settings;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.ODKAdapters;

namespace IxneVia.Client.BL.Framework.Settings
{
    /// <summary>
    /// Application settings used for ODK extensions and windows.
    /// </summary>
    public class SettingsPageODK : SettingsPage
    {
        #region Members


        /// <summary>
        /// Window property settings for ODK windows. They start as an empty list, so a fresh page
        /// can be added to without a null check.
        /// </summary>
        public IxneVia.BL.Interfaces.Framework.Settings.NotifiableSettingsProperty<List<WindowsPropertiesSettings>>
            ODKWindowProperties { get; } =
            new IxneVia.BL.Interfaces.Framework.Settings.NotifiableSettingsProperty<List<WindowsPropertiesSettings>>(
                new List<WindowsPropertiesSettings>());


        /// <summary>
        /// Settings for installed extensions. They are kept apart from InstalledUnpackedExtensions,
        /// so code that lists every extension has to read both lists.
        /// </summary>
        public IxneVia.BL.Interfaces.Framework.Settings.NotifiableSettingsProperty<List<ODKv2ExtensionSettings>>
            InstalledExtensions { get; } =
            new IxneVia.BL.Interfaces.Framework.Settings.NotifiableSettingsProperty<List<ODKv2ExtensionSettings>>(
                new List<ODKv2ExtensionSettings>());
        
        /// <summary>
        /// Settings for unpacked extensions, held in a list of their own that also starts empty.
        /// </summary>
        public IxneVia.BL.Interfaces.Framework.Settings.NotifiableSettingsProperty<List<ODKv2UnpackedExtensionSettings>>
            InstalledUnpackedExtensions { get; } =
            new IxneVia.BL.Interfaces.Framework.Settings.NotifiableSettingsProperty<List<ODKv2UnpackedExtensionSettings>>(
                new List<ODKv2UnpackedExtensionSettings>());

        /// <summary>
        /// Folder last used for unpacked packages. The default is read from
        /// Environment.GetFolderPath(SpecialFolder.Personal) once, when the page is constructed,
        /// and not read again later.
        /// </summary>
        public IxneVia.BL.Interfaces.Framework.Settings.NotifiableSettingsProperty<string>
            LastUnpackedPackagesPath { get; } =
            new IxneVia.BL.Interfaces.Framework.Settings.NotifiableSettingsProperty<string>(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal));

        /// <summary>
        /// Has the same Personal-folder default as LastUnpackedPackagesPath but is a separate
        /// property, so changing one path leaves the other as it was.
        /// </summary>
        public IxneVia.BL.Interfaces.Framework.Settings.NotifiableSettingsProperty<string>
            LastInstalledPackagesPath { get; } =
            new IxneVia.BL.Interfaces.Framework.Settings.NotifiableSettingsProperty<string>(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal));


        /// <summary>
        /// Boolean setting that starts as false until something sets it.
        /// </summary>
        public IxneVia.BL.Interfaces.Framework.Settings.NotifiableSettingsProperty<bool>
            EGSIsUninstallable { get; } =
            new IxneVia.BL.Interfaces.Framework.Settings.NotifiableSettingsProperty<bool>(false);


        /// <summary>
        /// Add-ins installed by the older package format; empty when there are none.
        /// </summary>
        public IxneVia.BL.Interfaces.Framework.Settings.NotifiableSettingsProperty<List<ODKAddInSettings>>
            InstalledAddIns { get; } =
            new IxneVia.BL.Interfaces.Framework.Settings.NotifiableSettingsProperty<List<ODKAddInSettings>>(
                new List<ODKAddInSettings>());

        /// <summary>
        /// The apps the users of this machine redeemed; starts as an empty list.
        /// </summary>
        public IxneVia.BL.Interfaces.Framework.Settings.NotifiableSettingsProperty<List<ODKRedeemedSettings>>
            RedeemedApps { get; } =
            new IxneVia.BL.Interfaces.Framework.Settings.NotifiableSettingsProperty<List<ODKRedeemedSettings>>(
                new List<ODKRedeemedSettings>());

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of <see cref="SettingsPageODK"/>
        /// </summary>
        /// <param name="i_Dispatcher">The calling thread's dispatcher</param>
        /// <param name="i_AppSettingsBase">The application settings which this page is part of</param>
        public SettingsPageODK(System.Windows.Threading.Dispatcher i_Dispatcher, AppSettingsBase i_AppSettingsBase) : base(i_Dispatcher, i_AppSettingsBase)
        {
        }

        #endregion
    }
}
