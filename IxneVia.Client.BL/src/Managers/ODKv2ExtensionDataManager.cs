/*
 * Keeps the client's in-memory registry of extensions (packaged apps, skins, TC apps, built-in
 * apps and a synthesized appstore entry), keyed by UID and by access name, and moves entries
 * between disk, the ODK settings lists and that registry. Startup calls Initialize and then
 * LoadExtensions, which rebuilds the registry from the installed and unpacked settings lists and
 * then scans the extension folder for leftover folders. Installing unpacks an OPK into a temp
 * folder, parses and validates its manifest.json, and moves it under a UID/version folder.
 * RegisterExtension then loads the result into the registry and records it in settings. Updates
 * arrive from package-info events or a background CheckForUpdates thread, and both download and
 * reinstall through DownloadAndInstallPackageAsync, while listeners follow changes through the
 * four Extension* events.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Reflection;
using System.Linq;
using System.Drawing;
using System.Runtime.Serialization;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.API;
using IxneVia.Client.BL.Utils;
using IxneVia.BL.Interfaces.Enums.Converters;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.BL.Framework.Settings;
using IxneviaUpdater;
using Ixnevia.Extensions;


namespace IxneVia.Client.BL.Managers
{
    /// <summary>
    /// Instance state is the two registry dictionaries, the uninstall counter and the update-thread
    /// handle. Several paths lock on m_Extensions itself as the registry lock, while lookups such
    /// as GetExtension and TestAndPrepareExtensionFromPath read it without that lock.
    /// </summary>
    public class ODKv2ExtensionDataManager
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        /// <summary>
        /// Maps legacy add-in IDs, as stored in InstalledAddIns, to the UIDs of their extension
        /// replacements. A null value marks an ID with no replacement, so both
        /// updateOldPackagesToExtensions and GetExtension treat it like an unmapped ID.
        /// </summary>
        private static Dictionary<string, string> s_OldToNewPackageIdMapping = new Dictionary<string, string>
        {
            { "FACEIT_FACEITApp", "eghgdacdhfhphgkcaadfofjeeebocdfcfkfjlgcb" },
            { "Author01_LTCRabbit", "njfnjdagfgbecokpedaphcfiibgdffcpamfpfjgb" },
            { "Author02_Twitch_Viewer", "mlabklopfbmknalichgkpaeholpipgooodjgjeil" },
            { "Ixnevia_Twitch", "oepmnephgakhodlemnladfmcnhfhbfdnbgolmcok" },
            { "OW_TC_Magicka", "gmlghfnegeooceablkfpkogkgoaioinglcegmnco" },
            { "OW_TC_Brothers", "pkmialacpmheedihemmhlcphliijmoggnehooajp" },
            { "OW_TC_Skyrim", "dbmjeklgcdcidlbbdljlilkmecpfmcbokkbfkdng" },
            { "OW_TC_Borderlands2", "joeclgddddpgebppbggppclphponhmonmhgdkcpl" },
            { "OW_TC_TW2AOK", "lhonpkinecpjckckncahdbbnpdimhagmhgbgplng" },
            { "OW_TC_Crysis2", "dmckohgpihfgpmbdbmklegjafniphljbgaiomphg" },
            { "OW_TC_DCUO", "gelgfngcaieiladnmcndpbangkbakpfffjkihlnn" },
            { "OW_TC_CastleCrashers", "fcnjcajiljbkaeachbomijdcojiejfgmegmpgnoi" },
            { "OW_TC_LEGOSWIII", "jlfndckidgcijbnenoogdkiingpnppnpkclmnmia" },
            { "OW_TC_FEAR3", "gphalfkbppbbmdnkedmbeigbjkchcbkccgfghpda" },
            { "Author03_GW2Mapper", "agllogcdkpoadnbbpjgljbjgflckdcnemgmalnnb" },
            { "Author04_GW2_TT", "eoboebjaopbjhbakahgkfmgnejlmnpopkdkhjpmj" },
            { "Author05_and_Author06_Dota_2_Timers", "dkbeiakilkolpobilbhpjiokdfccbniefoenhoak" },
            { "Author07_Guild_Bounty", "lbigbaopbomhgnfndjhbhnkifnpipbpnhafejppp" },
            { "Author08_GW2_Boons", "nbblbpngebfbpmboojgolfjdceecgfbaannpmbhm" },
            { "Author09_GW2_Guides", "lpebgcoekjipngccooongiiaekbdmbgkiiooenpp" },
            { "Author10_GW2_WvW_Timers", "paelkkeohgefdaihejnpljggoemhdbmmalgojhdc" },
            { "Author11_TactiCam", "pdelnlgfihdnljmahfahbjpmamagancmcldopfne" },
            { "Author12_Spotify", "lccbijpfijhjpdoljpljiehcjfdbkimidckobboh" },
            { "Author12_Google_Play_Music", "kbinjdkahagkmgpgplaejadbpnnlfcckbdjnlbne" },
            { "Author13_GW2_Overpowered", "jbcjpppahpbolbfgholdkipanfkhajbelbjinlfc" },
            { "Author11_MortarSniper", "kikdmmimafnhngieebpaoldjjgjeedlepkccjchl" },
            { "Author14_Aion_Faction_Translator", "phplfknnjlphmahojbaimfdbnjngncefolcfjkgn" },
            { "OW_WA_Joystiq", "kobbgoofcdcfpkdipjljpbnpeebcjmmgcghknmjn" },
            { "OW_WA_WowTalentCalculator", "eihgnldkookeeaebpphpdgappajbebnipomhdnnf" },
            { "OW_WA_Battlelog", "pmfennjegmmpmiahahacphkojadodolabdilkeci" },
            { "OW_WA_TF2CraftingAdvisor", "lmbeknknefciihidapgcmmcohamnbjmpnjoemddd" },
            { "OW_WA_Pandora", "bdodkehjadbgmdofohfebknnpimadffpgnnjinni" },

            // no longer official apps
            { "Author15_GW2_WvW_Timers", null },
            { "OW_WP_WTFast", null },
        };

        /// <summary>
        /// Registry keyed by UID. It holds hidden, failed and uninstalled entries as well as live
        /// ones. UnregisterExtension only changes an entry's InstallState and never removes it from
        /// here, and GetExtensions filters out hidden entries when it builds its result.
        /// </summary>
        private Dictionary<string, ExtensionData> m_Extensions = new Dictionary<string, ExtensionData>();
        /// <summary>
        /// Secondary index keyed by manifest AccessName. It is filled by AddBuiltInExtension and
        /// LoadExtension, and a later extension with the same access name replaces the earlier one.
        /// </summary>
        private Dictionary<string, ExtensionData> m_ExtensionsByAccessNames = new Dictionary<string, ExtensionData>();

        /// <summary>
        /// Guards only m_NumOfCurrentlyUninstallingApps, so reads and changes of the counter from
        /// different threads are serialized.
        /// </summary>
        private readonly object m_NumOfCurrentlyUninstallingAppsLock = new object();
        private int m_NumOfCurrentlyUninstallingApps;
        /// <summary>
        /// Non-null while a background update check runs. CheckForUpdates uses it as a re-entry
        /// guard, and checkForUpdates clears it when the pass ends.
        /// </summary>
        private Thread m_UpdateThread;

        #region Events
        /// <summary>
        /// Raised inside the registry lock when LoadExtension replaces an entry that has the same
        /// UID. It carries both the old and the new object and is raised before ExtensionLoaded.
        /// </summary>
        public event EventHandler<ExtensionUpdatedEventArgs> ExtensionUpdated;

        /// <summary>
        /// Raised after every successful LoadExtension call, outside the registry lock, with flags
        /// telling a silent load, an update and a new installation apart.
        /// </summary>
        public event EventHandler<ExtensionLoadedEventArgs> ExtensionLoaded;

        /// <summary>
        /// Raised by UnregisterExtension while the entry is in the Uninstalling state, before its
        /// shortcut, dock and settings data are removed.
        /// </summary>
        public event EventHandler<ExtensionRemovedEventArgs> ExtensionRemoved;

        /// <summary>
        /// Raised through FireExtensionInstalled after an OPK is unpacked and moved, and for
        /// built-in extensions on registration.
        /// </summary>
        public event EventHandler<ExtensionInstalledEventArgs> ExtensionInstalled;
        #endregion

        #region Num of Currently Uninstalling Apps
        /// <summary>
        /// Reads the counter under the same lock that Inc and Dec take, so a caller sees a fully
        /// applied count.
        /// </summary>
        public int NumOfCurrentlyUninstallingApps
        {
            get
            {
                lock (m_NumOfCurrentlyUninstallingAppsLock)
                {
                    return m_NumOfCurrentlyUninstallingApps;
                }
            }
        }

        public void IncNumOfCurrentlyUninstallingApps()
        {
            lock (m_NumOfCurrentlyUninstallingAppsLock)
            {
                ++m_NumOfCurrentlyUninstallingApps;
            }
        }

        public void DecNumOfCurrentlyUninstallingApps()
        {
            lock (m_NumOfCurrentlyUninstallingAppsLock)
            {
                // Decrements first and then clamps at zero, so an unmatched call cannot drive the
                // count negative. For example, 0 becomes -1 and is stored back as 0, while 3
                // becomes 2.
                m_NumOfCurrentlyUninstallingApps = Math.Max(0, --m_NumOfCurrentlyUninstallingApps);
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Does nothing when there are no subscribers or no extension. IsUpdate comes from
        /// GetExtension, so it is true when the UID, an access name or a mapped legacy ID already
        /// resolves in the registry. InstallExtensionFromPath calls this before RegisterExtension
        /// adds the new object, so a first install reports false.
        /// </summary>
        public void FireExtensionInstalled(ExtensionData i_Extension)
        {
            if (ExtensionInstalled != null && i_Extension != null)
            {
                ExtensionInstalled(this, new ExtensionInstalledEventArgs(i_Extension) { IsUpdate = GetExtension(i_Extension.UID) != null });
            }
        }
        #endregion

        #region Init
        /// <summary>
        /// Call once at startup, before LoadExtensions. The appstore entry must be in the registry
        /// before the first PackageInfoUpdated so that its pseudo version can be compared against
        /// the published store package.
        /// </summary>
        public void Initialize()
        {
            // Each call adds another delegate, so calling Initialize twice would run the update
            // handler twice per event.
            LoginSession.Instance.PackageUpdateDataManager.PackageInfoUpdated += PackageUpdateDataManager_PackageInfoUpdated;

            // Appstore
            ExtensionData appStoreData = createAppstoreExtensionData();
            if (appStoreData != null)
            {
                // createAppstoreExtensionData always returns an object, so the appstore entry is
                // always added under its computed UID.
                m_Extensions[appStoreData.UID] = appStoreData;
            }
        }

        #region Load appstore data

        private ExtensionData createAppstoreExtensionData()
        {
            ExtensionData data = new ExtensionData
            {
                UID = IxneVia.Client.CommonUtils.SharedFramework.Utils.CalculatePackageId("Ixnevia", "Ixnevia Appstore"),
                Type = ExtensionType.Store,
                InstallState = eInstallState.Installed,
                BasicMetadata = new ExtensionBasicMetadata
                {
                    Author = "Ixnevia",
                    Name = "Ixnevia Appstore",
                    Version = new Version(0, 0, 0, 0)
                }
            };

            // Load appstore info from app store folder
            string appStoreJsonPath = getPathToAppstoreJson();

            // Check if appstore exe exists
            if (File.Exists(appStoreJsonPath))
            {
                s_Logger.LogInfo("found appstore information, creating pseudo appstore package.");
                // Get appstore information (version) from appstore.json file
                // appstore.json file will always exist if the appstore exe exists
                // do try catch because json could be malformed
                try
                {
                    string appstoreJsonString = File.ReadAllText(appStoreJsonPath);
                    JObject appstoreJson = JObject.Parse(appstoreJsonString);

                    // could be null if no itention found
                    string appstoreVersionStr = (string)appstoreJson["active_version"];

                    // create dummy packageInfo for appstore
                    if (!string.IsNullOrEmpty(appstoreVersionStr))
                    {
                        // The Version constructor throws on malformed text such as "1.x". The
                        // catch below logs the error and leaves the version at 0.0.0.0.
                        Version appstoreVersion = new Version(appstoreVersionStr);
                        data.BasicMetadata.Version = appstoreVersion;
                        s_Logger.LogInfo("found appstore information with version {0}", appstoreVersion);
                    }
                }
                catch (Exception ex)
                {
                    s_Logger.HandleCatch(ex, "Failed creating pseudo appstore package");
                }
            }
            else
            {
                // The default entry is still returned, so the appstore can be treated as outdated
                // and installed by the update path.
                s_Logger.LogError("no appstore data found. creating dummy data so update can proceed.");
            }

            return data;
        }

        /// <summary>
        /// Probes three locations in order: the store versions folder, then a fixed version-named
        /// folder beside the entry assembly, then a plain Store folder beside it. Each later path
        /// is tried only when the earlier file is absent. The last candidate is returned even if it
        /// does not exist, and the caller checks File.Exists itself.
        /// </summary>
        private static string getPathToAppstoreJson()
        {
            // this is the appstore folder as seen by the client.
            // we need to look at both this location and this location + registered version location to find this information
            string appStoreJsonPath = Path.Combine(HelperCommonConfiguration.IxneviaStoreVersionsFolder, "appstore.json");

            s_Logger.LogInfo("looking for appstore information in {0}", HelperCommonConfiguration.IxneviaStoreVersionsFolder);
            // if this was not found, it might be because we are working in development mode settings.
            // in this case, the appstore location might be at the same version as client.BL
            if (!File.Exists(appStoreJsonPath))
            {
                string exePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                // This is the same literal version string that LoadExtension and
                // PrepareExtensionFromPath also use as the client version.
                string versionPath = Path.Combine(exePath, "0.85.199.0");
                string probableStoreVersionFolder = Path.Combine(versionPath, "Store");
                appStoreJsonPath = Path.Combine(probableStoreVersionFolder, "appstore.json");
                s_Logger.LogInfo("not found there, looking for appstore information in {0}", probableStoreVersionFolder);

                if (!File.Exists(appStoreJsonPath))
                {
                    probableStoreVersionFolder = Path.Combine(exePath, "Store");
                    appStoreJsonPath = Path.Combine(probableStoreVersionFolder, "appstore.json");
                    s_Logger.LogInfo("not found there also, might be development mode. looking for appstore information in {0}", probableStoreVersionFolder);
                }
            }

            return appStoreJsonPath;
        }
        #endregion

        #region Load built in apps data
        /// <summary>
        /// Adds the built-in entry to both indexes without taking the registry lock. The
        /// access-name index uses the indexer, so a null AccessName makes the Dictionary throw
        /// ArgumentNullException.
        /// </summary>
        public ExtensionData AddBuiltInExtension(IBuiltInAppData data)
        {
            ExtensionData extData = createBuiltInExtension(data);
            m_Extensions[extData.UID] = extData;
            m_ExtensionsByAccessNames[extData.Metadata.AccessName] = extData;
            return extData;
        }

        /// <summary>
        /// Builds a built-in entry whose Metadata and BasicMetadata are the same object. The UID is
        /// computed from author "Ixnevia" and the app name, and updateExtensionUID recomputes it
        /// from the same two values, so the result does not change. StoreIconPath is copied into a
        /// new Pair, so later edits to the entry do not alias the source object's pair.
        /// </summary>
        private static ExtensionData createBuiltInExtension(IBuiltInAppData data)
        {
            ExtensionData extData = new ExtensionData();
            extData.Type = ExtensionType.BuiltIn;
            extData.Metadata = new ExtensionMetadata
            {
                Author = "Ixnevia",
                Name = data.Name,
                DockButtonTitle = data.Title,
                MinimumIxneviaVersion = data.MinimumIxneviaVersion,
                Version = data.Version,
                Description = data.Description,
                Icon = data.Icon,
                StoreIconPath = data.StoreIconPath == null ? null : new IxneVia.BL.Interfaces.DataStructures.Pair<string, string> { A = data.StoreIconPath.A, B = data.StoreIconPath.B },
                AccessName = data.AccessName
            };
            // Both properties now reference one object, so later edits through either one are seen
            // by both.
            extData.BasicMetadata = extData.Metadata;
            extData.UID = IxneVia.Client.CommonUtils.SharedFramework.Utils.CalculatePackageId(extData.Metadata.Author, extData.Metadata.Name);
            extData.Data = data;
            extData.HideFromStore = !data.ShowInStore;

            updateExtensionUID(extData);
            return extData;
        }
        #endregion

        /// <summary>
        /// Exposes the static dictionary itself rather than a copy, so callers share the mapping
        /// that GetExtension consults.
        /// </summary>
        public static Dictionary<string, string> OldToNewPackageIdMapping
        {
            get
            {
                return s_OldToNewPackageIdMapping;
            }
        }

        /// <summary>
        /// Version of Package handler for loading extension.
        /// </summary>
        private void PackageUpdateDataManager_PackageInfoUpdated(object sender, EventArgs e)
        {
            // Candidates are collected under the lock and updated after the lock is released, so
            // download and installation work starts without holding the registry lock.
            List<ExtensionData> extsToUpdate = new List<ExtensionData>();
            lock (m_Extensions)
            {
                foreach (ExtensionData pkg in m_Extensions.Values)
                {
                    PackageInfo pi = LoginSession.Instance.PackageUpdateDataManager.GetPackageInfo(pkg.UID);
                    if (pi != null && pi.PackageVersion > pkg.BasicMetadata.Version)
                    {
                        if (DoesPackageMatchCurrentClientVersion(pi))
                        {
                            extsToUpdate.Add(pkg);
                        }
                        else
                        {
                            s_Logger.LogInfo("An update exists for {0} ({1}) but doesn't match the user's ow-client version {2}", pi.Name, pi.PackageID, LoginSession.CurrentVersion);
                        }
                    }
                }
            }

            foreach (ExtensionData extData in extsToUpdate)
            {
                updateExtension(extData);
            }

            // Runs after the version-based pass, on every package-info update, so legacy add-ins
            // are migrated once their replacement package info becomes available.
            updateOldPackagesToExtensions();
        }

        /// <summary>
        /// Both bounds are inclusive, and a null bound is ignored. With a minimum of 1.0 and a
        /// maximum of 2.0, a client at 2.0 matches and a client at 2.1 does not. A malformed
        /// LoginSession.CurrentVersion makes the Version constructor throw.
        /// </summary>
        private bool DoesPackageMatchCurrentClientVersion(PackageInfo pi)
        {
            bool doesMatch = true;
            Version currVersion = new Version(LoginSession.CurrentVersion);

            if (pi.MinimalIxneviaVersion != null && pi.MinimalIxneviaVersion > currVersion)
            {
                doesMatch = false;
            }

            if (pi.MaximumIxneviaVersion != null && pi.MaximumIxneviaVersion < currVersion)
            {
                doesMatch = false;
            }

            return doesMatch;
        }

        /// <summary>
        /// Some old package ids may be updated as extension
        /// if we did not remove them we will have duplicate packages
        /// </summary>
        private void updateOldPackagesToExtensions()
        {
            // With no legacy add-ins list there is nothing to migrate.
            if (SettingsBL.StaticODK.InstalledAddIns.Value == null)
            {
                return;
            }

            // Iterates a snapshot because installUpdatedPackage's download callback removes
            // entries from the live list.
            var installedApps = SettingsBL.StaticODK.InstalledAddIns.Value.ToArray();
            foreach (var installedApp in installedApps)
            {
                string newUID;
                if (s_OldToNewPackageIdMapping.TryGetValue(installedApp.Id, out newUID) && newUID != null)
                {
                    // The new extension is already in the registry, so no download happens. The
                    // legacy entry stays in InstalledAddIns in this case.
                    if (m_Extensions.ContainsKey(newUID))
                    {
                        s_Logger.LogInfo("No need to update old package '{0}'. New extension version already installed as UID: {1}", installedApp.Id, newUID);
                    }
                    else
                    {
                        s_Logger.LogInfo("Updating old package '{0}'. New UID: {1}", installedApp.Id, newUID);
                        PackageInfo pi = LoginSession.Instance.PackageUpdateDataManager.GetPackageInfo(newUID);
                        if (pi != null)
                        {
                            installUpdatedPackage(installedApp, pi);
                        }
                        else
                        {
                            s_Logger.LogInfo("Did not find updated package for '{0}' (UID: {1})", installedApp.Id, newUID);
                        }
                    }
                }
                else
                {
                    s_Logger.LogInfo("Did not find new package UID for '{0}'", installedApp.Id);
                }
            }
        }

        /// <summary>
        /// The callback order matters. It deletes the legacy shortcut, installs with the UID test
        /// enabled, forces the extension enabled, and registers it. Only when registration succeeds
        /// does it drop the legacy settings entry and save. Any earlier failure leaves the legacy
        /// entry in place, so the next PackageInfoUpdated tries the migration again.
        /// </summary>
        private void installUpdatedPackage(ODKAddInSettings oldAddinSettings, PackageInfo pi)
        {
            ODKv2PackageDownloadHelper.Instance.DownloadPackageFileAsync(pi.Files[ePackageFileType.App], (pkgFileInfo, fileInfo) =>
            {
                AppShortcutHelper.DeleteShortcutForApp(oldAddinSettings.Id);

                // The UID test is on here, so a package whose UID is already installed at a
                // different path yields null and nothing is registered.
                ExtensionData extData = InstallExtensionFromPath(fileInfo.FullName);
                if (extData != null)
                {
                    extData.IsEnabled = true;
                    bool registered = RegisterExtension(extData);
                    if (registered)
                    {
                        SettingsBL.StaticODK.InstalledAddIns.Value.Remove(oldAddinSettings);
                        SettingsBL.StaticODK.SaveAsync();
                    }
                }
            }, (pkgFileInfo, ex) =>
            {
                s_Logger.LogWarning("Failed downloading content file for package '{0}'", pkgFileInfo.ContainingPackage.PackageID);
            });
        }


        /// <summary>
        /// Load all extensions from disk
        /// </summary>
        public void LoadExtensions()
        {
            // The order matters. Installed entries load first. Unpacked ones follow and can
            // replace an installed entry with the same UID through LoadExtension's update path.
            // The folder scan runs last and skips every UID already loaded. The save at the end
            // persists the settings changes made while loading.
            loadInstalledExtensions();
            loadUnpackedExtensions();
            findUninstalledExtensions();

            SettingsBL.StaticODK.SaveAsync();
        }

        /// <summary>
        /// Treats each subfolder name of the extension root as a UID. Folders with no registry
        /// entry, such as those left after UnregisterExtension, become Uninstalled entries so they
        /// can still be listed. Errors are suppressed so that no dialogs appear at startup.
        /// </summary>
        private void findUninstalledExtensions()
        {
            string extensionPath = ODKv2Manager.GetLocalExtensionPath();
            if (!Directory.Exists(extensionPath))
            {
                return;
            }

            s_Logger.LogInfo("Collecting uninstalled extensions from extension installation folder...");

            string[] directories = Directory.GetDirectories(extensionPath);
            foreach (string directory in directories)
            {
                try
                {
                    string uid = Path.GetFileName(directory);
                    if (m_Extensions.ContainsKey(uid))
                    {
                        continue;
                    }

                    // Load extension
                    ExtensionData ext = LoadExtension(uid, null, true);
                    if (ext != null)
                    {
                        // PrepareExtensionFromPath sets InstallState to Installed, so the state
                        // has to be overwritten here before the entry is added.
                        ext.InstallState = eInstallState.Uninstalled;
                        if (validateExtension(ext, ext.PathOnDisk, true))
                        {
                            // Add would throw on a duplicate key, but the ContainsKey check above
                            // prevents one, and the catch below covers any other failure.
                            m_Extensions.Add(uid, ext);
                        }
                    }
                }
                catch (Exception ex)
                {
                    s_Logger.LogWarning("Could not load pontential uninstalled extension: " + ex);
                }
            }
        }

        /// <summary>
        /// Loads developer folders that are used in place. A folder whose manifest fails still gets
        /// a disabled placeholder entry, and an exception marks the settings entry as disabled for
        /// the next start.
        /// </summary>
        private void loadUnpackedExtensions()
        {
            s_Logger.LogInfo("Loading {0} unpacked extensions...", SettingsBL.StaticODK.InstalledUnpackedExtensions.Value.Count);

            foreach (var unpacked in SettingsBL.StaticODK.InstalledUnpackedExtensions.Value.ToList())
            {
                try
                {
                    // Dialogs are not suppressed on this path, so an invalid manifest in an
                    // unpacked folder shows an error at startup.
                    ExtensionData ext = CreateUnpackedExtensionFromPath(unpacked.Path);
                    if (ext != null)
                    {
                        ext.IsEnabled = !unpacked.IsDisabled;
                        this.LoadExtension(ext, true);
                    }
                    else
                    {
                        // Failed loading extension
                        // Use saved data for creating a faked extension entry so the developer will be able to see the failed apps
                        string name = (!string.IsNullOrEmpty(unpacked.Name)) ? unpacked.Name : Path.GetFileName(unpacked.Path);

                        // The placeholder gets non-null metadata, a 1x1 icon, an empty window set
                        // and LoadError, so consumers that read these fields still work while the
                        // app stays disabled.
                        ExtensionData fakedExtensionData = new ExtensionData
                        {
                            Metadata = new ExtensionMetadata
                            {
                                Name = name ?? string.Empty,
                                Description = unpacked.Description ?? string.Empty,
                                Author = unpacked.Author ?? string.Empty,
                                Version = new Version(),
                                MinimumIxneviaVersion = new Version(),
                                Icon = new Bitmap(1, 1)
                            },
                            Data = new WebAppSettings
                            {
                                Windows = new Dictionary<string, ExtensionWindowData>(),
                                StartWindow = string.Empty,
                            },
                            PathOnDisk = unpacked.Path,
                            IsEnabled = false,
                            IsUnpacked = true,
                            LoadError = true
                        };

                        // The UID comes from the saved author and name. Two failed folders with
                        // the same pair get the same UID, and the later one replaces the earlier
                        // in the registry.
                        updateExtensionUID(fakedExtensionData);

                        this.LoadExtension(fakedExtensionData, true);
                    }
                }
                catch (Exception ex)
                {
                    s_Logger.LogError("Error loading unpacked extension from path: {0}, exception: {1}", unpacked.Path, ex.ToString());
                    // Persisted by the SaveAsync in LoadExtensions. On the next start the folder
                    // is still tried, but it loads with IsEnabled false.
                    unpacked.IsDisabled = true;
                }
            }
        }

        private void loadInstalledExtensions()
        {
            s_Logger.LogInfo("Loading {0} installed extensions...", SettingsBL.StaticODK.InstalledExtensions.Value.Count);

            foreach (var installed in SettingsBL.StaticODK.InstalledExtensions.Value.ToList())
            {
                try
                {
                    // Falls back to the newest version folder when the recorded version folder is
                    // missing. A null result is skipped silently and keeps its settings entry.
                    ExtensionData ext = LoadExtension(installed.UID, installed.VersionData.Version);
                    if (ext != null)
                    {
                        ext.IsEnabled = !installed.IsDisabled;
                        this.LoadExtension(ext, true);
                    }
                }
                catch (Exception ex)
                {
                    s_Logger.LogError("Error loading installed extension: {0}, exception: {1}", installed.UID, ex.ToString());
                    // Removing from the live list is allowed here because the loop iterates a
                    // copy.
                    SettingsBL.StaticODK.InstalledExtensions.Value.Remove(installed);
                }
            }
        }

        #endregion

        #region Installation & Uninstallation
        /// <summary>
        /// Unpacked extensions stay where they are: PathOnDisk points at the source folder, and
        /// nothing is copied. The UID test runs, so a UID already installed at another path makes
        /// this return null.
        /// </summary>
        public ExtensionData CreateUnpackedExtensionFromPath(string i_Path)
        {
            ExtensionData newExtension = TestAndPrepareExtensionFromPath(i_Path, false);
            if (newExtension == null)
            {
                return null;
            }

            newExtension.IsUnpacked = true;
            newExtension.PathOnDisk = i_Path;

            return newExtension;
        }

        internal static ExtensionData LoadExtension(string i_UID, string i_Version, bool i_SuppressErrors = false)
        {
            string searchPath = Path.Combine(ODKv2Manager.GetLocalExtensionPath(), i_UID);
            string extensionPath = null;
            if (!string.IsNullOrEmpty(i_Version))
            {
                extensionPath = Path.Combine(searchPath, i_Version);
            }

            if (!Directory.Exists(extensionPath))
            {
                // If not found, use the last version from the local extensions path
                if (!Directory.Exists(searchPath))
                {
                    return null;
                }

                var versionDirs = Directory.GetDirectories(searchPath);
                if (versionDirs.Length > 0)
                {
                    // GetDirectories returns full paths, which are ordered here by string
                    // comparison before the last one is taken. Path.Combine returns its second
                    // argument unchanged when that argument is rooted, so extensionPath becomes
                    // that full path.
                    Array.Sort(versionDirs);
                    string version = versionDirs[versionDirs.Length - 1];
                    extensionPath = Path.Combine(searchPath, version);
                }
                else
                {
                    return null;
                }
            }

            // Load manifest and parse it to object
            ExtensionData ext = PrepareExtensionFromPath(extensionPath, i_SuppressErrors);

            // Make sure new objects have all the right paths
            if (ext != null)
            {
                // The UID is taken from the folder name instead of being recomputed from author
                // and name, and PathOnDisk points at the chosen version folder.
                ext.UID = i_UID;
                ext.PathOnDisk = extensionPath;
            }

            return ext;
        }

        /// <summary>
        /// Returns all extensions
        /// </summary>
        public ExtensionData[] GetExtensions()
        {
            List<ExtensionData> extensions;
            lock (m_Extensions)
            {
                extensions = new List<ExtensionData>();
                foreach (var ext in m_Extensions.Values)
                {
                    if (ext.IsHidden == false)
                    {
                        extensions.Add(ext);
                    }
                }
            }

            return extensions.ToArray();
        }

        /// <summary>
        /// Validate extension, load plugin - fire events
        /// </summary>
        public bool LoadExtension(ExtensionData i_Extension, bool i_Silently, bool i_IgnoreVersion = false)
        {
            if (i_Extension == null)
            {
                s_Logger.LogInfo("LoadExtension - i_Extension was null");
                return false;
            }

            s_Logger.LogInfo("Loading extension {0} {1}...", i_Extension.UID, (i_Silently) ? "silently" : "");

            ExtensionBasicMetadata metadata = i_Extension.BasicMetadata;

            // Check OW version
            string OWVersion = "0.85.199.0";
            // Compared against the same fixed version literal used elsewhere in this class. An
            // extension requiring more is kept but marked LoadError and disabled.
            if (metadata.MinimumIxneviaVersion > new Version(OWVersion))
            {
                string error = string.Format("Extension '{0}' requires ixnevia version higher than the current.", metadata.Name);
                s_Logger.LogWarning(error);
                i_Extension.LoadError = true;
                i_Extension.IsEnabled = false;
            }

            bool isUpdate = false;
            lock (m_Extensions)
            {
                // Check if app is updated
                // Only update if new version is higher or equals to the existing version
                ExtensionData existingExtension;
                if (m_Extensions.ContainsKey(i_Extension.UID))
                {
                    existingExtension = m_Extensions[i_Extension.UID];
                    isUpdate = true;
                    // A downgrade still replaces the existing entry, but it is marked as failed.
                    // For example, when 2.0 is registered and 1.5 arrives, 1.5 is stored disabled.
                    // An equal version passes, and i_IgnoreVersion skips this check.
                    if (!i_IgnoreVersion && metadata.Version < existingExtension.BasicMetadata.Version)
                    {
                        (i_Extension).LoadError = true;
                        (i_Extension).IsEnabled = false;
                    }

                    m_Extensions[i_Extension.UID] = i_Extension;

                    if (ExtensionUpdated != null)
                    {
                        ExtensionUpdated(this, new ExtensionUpdatedEventArgs(existingExtension, i_Extension));
                    }
                }
                else
                {
                    m_Extensions[i_Extension.UID] = i_Extension;
                }

                // AccessName is a different string each user of an extension can use to get information regarding the extension.
                // Typically, an app will have an access name if it opened an API to other users without giving them
                // a specific Author.Name string (for example, when TC games are not able to supply an Author.Name due to Trademark issues)
                if (!String.IsNullOrEmpty(metadata.AccessName))
                {
                    // Empty access names are not indexed, and a later extension with the same
                    // access name overwrites the earlier one.
                    m_ExtensionsByAccessNames[metadata.AccessName] = i_Extension;
                }
            }

            if (ExtensionLoaded != null)
            {
                // A silent load, such as every startup load, never counts as a new installation.
                // RegisterExtension loads non-silently, so a first registration reports
                // IsNewInstallation true.
                ExtensionLoaded(this, new ExtensionLoadedEventArgs(i_Extension, i_Silently) { IsUpdate = isUpdate, IsNewInstallation = !isUpdate && !i_Silently });
            }

            return i_Extension.IsEnabled;
        }

        /// <summary>
        /// Register extension to app settings and the client
        /// </summary>
        public bool RegisterExtension(ExtensionData i_Extension)
        {
            if (i_Extension == null)
            {
                throw new ArgumentNullException("i_Extension");
            }

            ExtensionMetadata metadata = i_Extension.Metadata;
            s_Logger.LogInfo("Registering extension {0} ({1})", i_Extension.BasicMetadata.Name, i_Extension.UID);

            // Built-in extensions are already registered
            if (i_Extension.Type == ExtensionType.BuiltIn)
            {
                i_Extension.InstallState = eInstallState.Installed;
                FireExtensionInstalled(i_Extension);
                return true;
            }

            bool loaded = LoadExtension(i_Extension, false);
            if (!loaded)
            {
                return false;
            }

            // On TC apps install, copy the icon received to ixnevia path, and create a shortcut
            if (i_Extension.Type == ExtensionType.TCApp)
            {
                // Runs after a successful load and before the settings entry is written.
                specialHandleForTCApps(i_Extension);
            }

            // check if extension is unpacked or not
            if (i_Extension.IsUnpacked == true)
            {
                registerUnpackedExtension(i_Extension, metadata);
            }
            else
            {
                registerExtension(i_Extension);
            }

            SettingsBL.StaticODK.SaveAsync();
            return true;
        }

        /// <summary>
        /// Keyed by UID. An existing entry has only its VersionData replaced, so its IsDisabled
        /// flag and any other saved fields are kept.
        /// </summary>
        private void registerExtension(ExtensionData i_Extension)
        {
            //get settings
            ODKv2ExtensionSettings extensionSettings = SettingsBL.StaticODK.InstalledExtensions.Value
                .Find(x => x.UID == i_Extension.UID);

            //if no installed app - create a new one
            if (extensionSettings == null)
            {
                SettingsBL.StaticODK.InstalledExtensions.Value.Add(new ODKv2ExtensionSettings
                {
                    UID = i_Extension.UID,
                    VersionData = new ODKAddInSettingsVersionData
                        {
                            Version = i_Extension.BasicMetadata.Version.ToString()
                        }
                });
            }
                //if app already exist - update its version
            else
            {
                extensionSettings.VersionData = new ODKAddInSettingsVersionData
                {
                    Version = i_Extension.BasicMetadata.Version.ToString()
                };
            }
        }

        /// <summary>
        /// Keyed by folder path. An existing entry is left untouched, so its saved name, author and
        /// description are not refreshed on re-registration.
        /// </summary>
        private void registerUnpackedExtension(ExtensionData i_Extension, ExtensionMetadata metadata)
        {
            ODKv2UnpackedExtensionSettings unpackedExtensionSettings = SettingsBL.StaticODK.InstalledUnpackedExtensions.Value
                .Find(x => x.Path == i_Extension.PathOnDisk);

            if (unpackedExtensionSettings == null)
            {
                //create a new one
                ODKv2UnpackedExtensionSettings newUnpackedExtensionSetting = new ODKv2UnpackedExtensionSettings
                {
                    Path = i_Extension.PathOnDisk,
                    Name = metadata.Name,
                    Author = metadata.Author,
                    Description = metadata.Description
                };

                //add it to our installed unpacked extensions list
                SettingsBL.StaticODK.InstalledUnpackedExtensions.Value.Add(newUnpackedExtensionSetting);
            }
        }

        /// <summary>
        /// Special operations for TC apps
        /// </summary>
        private void specialHandleForTCApps(ExtensionData i_Extension)
        {
            // The cast assumes TCApp entries carry TouchControlSettings. The icon path is resolved
            // relative to the extension folder and copied under a random name with an .ico
            // extension, so repeated installs create new icon files rather than overwriting each
            // other. TC initialization is skipped when LoginSession has no TCManager.
            TouchControlSettings tc = (TouchControlSettings)i_Extension.Data;
            if (!String.IsNullOrEmpty(tc.DesktopIconPath))
            {
                string tcIconPath = Path.GetFullPath(Path.Combine(i_Extension.PathOnDisk, tc.DesktopIconPath));
                if (File.Exists(tcIconPath))
                {
                    string newPath = Path.Combine(IxneviaInfo.IxneviaAppIconsFolder, Path.ChangeExtension(Path.GetRandomFileName(), "ico"));
                    File.Copy(tcIconPath, newPath);
                    AppShortcutHelper.CreateShortcutForApp(i_Extension.UID, i_Extension.Metadata.Description, newPath);
                }
            }
            LoginSession.Instance.TCManager?.InitializeTCApp(i_Extension.UID, tc.GameClassID, TCManager.GetShowJoystickNotificationFromTCWidgetId(i_Extension.UID), i_Extension);
        }

        /// <summary>
        /// Uninstalling happens in two stages. Under the registry lock the entry is marked
        /// Uninstalling, ExtensionRemoved is raised, and the shortcut, dock-list entry and TC
        /// settings are removed. Afterwards the settings entry is dropped and the state becomes
        /// Uninstalled. The entry stays in the registry and its folder stays on disk, so
        /// findUninstalledExtensions finds that folder again on a later start.
        /// </summary>
        public void UnregisterExtension(ExtensionData i_Extension)
        {
            lock (m_Extensions)
            {
                i_Extension.InstallState = eInstallState.Uninstalling;

                // Remove from dock
                if (ExtensionRemoved != null)
                {
                    ExtensionRemoved(this, new ExtensionRemovedEventArgs(i_Extension));
                }

                //remove from dock
                AppShortcutHelper.DeleteShortcutForApp(i_Extension.UID);
                SettingsBL.StaticGeneral.ItemsRemovedFromDock.Value.Remove(GeneralUtils.GetButtonNameByButtonType(i_Extension));
                SettingsBL.StaticGeneral.SaveAsync();

                if (i_Extension.Type == ExtensionType.TCApp)
                {
                    specialHandleTCAppsRemoval(i_Extension);
                }
            }

            if (i_Extension.IsUnpacked)
            {
                //remove it from our unpacked extensions list
                var unpackedExtension = SettingsBL.StaticODK.InstalledUnpackedExtensions.Value
                    .Find(x => x.Path == i_Extension.PathOnDisk);

                // When no entry matches, Find yields null and Remove of null leaves the list
                // unchanged.
                SettingsBL.StaticODK.InstalledUnpackedExtensions.Value.Remove(unpackedExtension);
            }
            else
            {
                ODKv2ExtensionSettings extensionSettings = SettingsBL.StaticODK.InstalledExtensions.Value
                    .Find(x => x.UID == i_Extension.UID);
                SettingsBL.StaticODK.InstalledExtensions.Value.Remove(extensionSettings);
            }

            i_Extension.InstallState = eInstallState.Uninstalled;
            SettingsBL.StaticODK.SaveAsync();
        }

        private void specialHandleTCAppsRemoval(ExtensionData i_Extension)
        {
            // Handle special settings handling for certain extension types
            if (SettingsBL.StaticTC.TCSettings.Value != null)
            {
                // Only the first TC setting with the extension's GameClassID is removed.
                int gameClassId = ((TouchControlSettings)i_Extension.Data).GameClassID;
                TCSettings tcSetting = SettingsBL.StaticTC.TCSettings.Value.FirstOrDefault(x => x.GameClassId == gameClassId);
                if (tcSetting != null)
                {
                    SettingsBL.StaticTC.TCSettings.Value.Remove(tcSetting);
                    SettingsBL.StaticTC.SaveAsync();
                }
            }
        }

        /// <summary>
        /// Picks a temp folder name that does not exist yet, unpacks the OPK into it and installs
        /// from there. The result is announced but not registered, so callers must call
        /// RegisterExtension afterwards. A null result means validation failed and no event is
        /// raised.
        /// </summary>
        public ExtensionData InstallExtensionFromPath(string i_Path, bool i_SkipUIDTest = false)
        {
            s_Logger.LogInfo("Installing extension from path " + i_Path);

            // Generate pre-installtation path
            string tempPath = null;
            while (tempPath == null || Directory.Exists(tempPath))
            {
                tempPath = HelperCommonConfiguration.GenerateTempFileName();
            }

            s_Logger.LogInfo("Unpacking OPK to " + tempPath);
            FilesHelper.UnpackZip(i_Path, tempPath);

            ExtensionData extensionData = InstallExtensionFromTempPath(tempPath, i_SkipUIDTest);
            if (extensionData != null)
            {
                FireExtensionInstalled(extensionData);
            }

            return extensionData;
        }

        /// <summary>
        /// Install an extension from a temporal path where the extension files are located
        /// for example: temp path after unpacking an OPK
        /// Returns the new extension data
        /// </summary>
        public ExtensionData InstallExtensionFromTempPath(string tempPath, bool i_SkipUIDTest = false)
        {
            // Test path
            ExtensionData newExtension = TestAndPrepareExtensionFromPath(tempPath, i_SkipUIDTest);
            // A null result means the manifest was missing, unparsable or invalid, or the UID
            // clashed, and the reason has already been logged or shown.
            if (newExtension == null)
            {
                return null;
            }

            // Move to final path
            string destPath;
            ExtensionBasicMetadata extensionMetadata = newExtension.BasicMetadata;

            if (newExtension.Type == ExtensionType.Store)
            {
                // The store goes to the store versions folder and rewrites appstore.json. Every
                // other type goes under the extension root by UID and version.
                destPath = prepareAppstoreFolder(extensionMetadata);
            }
            else
            {
                destPath = prepareExtensionFolder(newExtension);
            }

            s_Logger.LogInfo("Attempting to move the installation to its target path: " + destPath);

            try
            {
                // Directory.Move needs the destination to be missing and its parent to exist, and
                // it can fail, for example, across volumes. The fallback mirrors the directory
                // tree and copies files with overwrite, skipping files that fail. In that case the
                // temp folder is left in place.
                Directory.Move(tempPath, destPath);
            }
            catch (Exception)
            {
                s_Logger.LogWarning(String.Format("Couldn't move {0} to {1}, copying files one by one instead.", tempPath, destPath));

                //create all of the directories
                foreach (string dirPath in Directory.GetDirectories(tempPath, "*", SearchOption.AllDirectories))
                {
                    // Maps each temp subpath onto the destination by replacing the temp prefix
                    // text, so the relative layout is preserved.
                    Directory.CreateDirectory(dirPath.Replace(tempPath, destPath));
                }

                //copy all the files & Replaces any files with the same name
                foreach (string newPath in Directory.GetFiles(tempPath, "*.*", SearchOption.AllDirectories))
                {
                    try
                    {
                        File.Copy(newPath, newPath.Replace(tempPath, destPath), true);
                    }
                    catch
                    {
                        s_Logger.LogWarning(String.Format("Failed to copy file {0} to {1}, skipping it...", newPath, newPath.Replace(tempPath, destPath)));
                    }
                }
            }

            // Each icon pair's A is replaced with the final folder and its B is kept, so the pairs
            // resolve against the installed location rather than the temp folder the manifest was
            // read from.
            if (newExtension.Metadata != null)
            {
                if (newExtension.Metadata.IconPath != null)
                {
                    newExtension.Metadata.IconPath = new IxneVia.BL.Interfaces.DataStructures.Pair<string, string> { A = destPath, B = newExtension.Metadata.IconPath.B };
                }

                if (newExtension.Metadata.IconGrayPath != null)
                {
                    newExtension.Metadata.IconGrayPath = new IxneVia.BL.Interfaces.DataStructures.Pair<string, string> { A = destPath, B = newExtension.Metadata.IconGrayPath.B };
                }

                if (newExtension.Metadata.StoreIconPath != null)
                {
                    newExtension.Metadata.StoreIconPath = new IxneVia.BL.Interfaces.DataStructures.Pair<string, string> { A = destPath, B = newExtension.Metadata.StoreIconPath.B };
                }
            }

            newExtension.PathOnDisk = destPath;
            return newExtension;
        }

        /// <summary>
        /// Returns &lt;extension root&gt;/&lt;UID&gt;/&lt;version&gt;. An existing folder for the
        /// same version is force-deleted so that a reinstall replaces it. Only the UID parent
        /// folder is created, because Directory.Move needs the leaf folder not to exist.
        /// </summary>
        private static string prepareExtensionFolder(ExtensionData ext)
        {
            // Prepare target path
            string destPath;
            string extensionRootDest = ODKv2Manager.GetLocalExtensionPath();
            string extensionUIDDest = Path.Combine(extensionRootDest, ext.UID);
            destPath = Path.Combine(extensionUIDDest, ext.BasicMetadata.Version.ToString());

            // Create or clean destination folder
            if (Directory.Exists(destPath))
            {
                s_Logger.LogInfo("Target path already exists. Deleting it.");
                FilesHelper.ForceDeleteDirectory(destPath, true);
            }

            if (!Directory.Exists(extensionUIDDest))
            {
                s_Logger.LogInfo("Target folder doesn't exist. Creating it.");
                Directory.CreateDirectory(extensionUIDDest);
            }

            return destPath;
        }

        /// <summary>
        /// Returns &lt;store folder&gt;/&lt;version&gt; and writes that version as active_version
        /// before the files are moved. If the store folder exists but appstore.json does not,
        /// ReadAllText throws to the caller. An existing version folder is not deleted, so Move
        /// then fails and the copy fallback overwrites it.
        /// </summary>
        private static string prepareAppstoreFolder(ExtensionBasicMetadata metadata)
        {
            string destPath;
            string store = HelperCommonConfiguration.IxneviaStoreVersionsFolder;
            destPath = Path.Combine(store, metadata.Version.ToString());

            // check if store directory already exists
            string appstoreJsonPath = Path.Combine(store, "appstore.json");
            JObject appstoreJson;
            if (!Directory.Exists(store))
            {
                s_Logger.LogInfo("Target store folder doesn't exist. Creating it.");
                Directory.CreateDirectory(store);
                appstoreJson = new JObject();
            }
            else
            {
                // appstore json will almost definitely exist if Store already exists
                string appstoreJsonString = File.ReadAllText(appstoreJsonPath);
                appstoreJson = JObject.Parse(appstoreJsonString);
            }

            appstoreJson["active_version"] = metadata.Version.ToString();
            string appstoreUpdatedJsonString = JsonConvert.SerializeObject(appstoreJson);
            File.WriteAllText(appstoreJsonPath, appstoreUpdatedJsonString);

            return destPath;
        }

        /// <summary>
        /// Runs the shared install checks in order: manifest.json must exist, the manifest must
        /// parse, validation must pass with dialogs shown, the UID is recomputed from author and
        /// name, and no other installed extension may use that UID from a different folder.
        /// Reloading from the same path passes the UID check, which is what lets an unpacked folder
        /// be registered again.
        /// </summary>
        public ExtensionData TestAndPrepareExtensionFromPath(string i_Path, bool i_SkipUIDTest = false)
        {
            s_Logger.LogInfo("Testing and preparing extension from path: " + i_Path);

            // Make sure that a manifest exists
            string manifestPath = Path.Combine(i_Path, "manifest.json");
            if (!File.Exists(manifestPath))
            {
                s_Logger.LogWarning("Manifest file is missing from path: " + i_Path);
                showError("Missing 'manifest.json' file.\n\nPath: ", i_Path);
                return null;
            }

            ExtensionData extension = PrepareExtensionFromPath(i_Path);
            if (extension == null)
            {
                return null;
            }

            if (!validateExtension(extension, i_Path))
            {
                return null;
            }

            //make sure apps with different Author+Name values don't generate the same UID
            updateExtensionUID(extension);

            // Test uid
            if (i_SkipUIDTest == false)
            {
                ExtensionData existingExtension;
                // Returns null on a clash for any type, but shows a dialog only for
                // ExtensionType.Extension. The other types are rejected silently apart from the
                // log.
                if (m_Extensions.TryGetValue(extension.UID, out existingExtension) == true && existingExtension.IsInstalled == true && existingExtension.PathOnDisk != i_Path)
                {
                    if (extension.Type == ExtensionType.Extension)
                    {
                        showError("Extension with the same UID already installed.\n\nApp Name: " + extension.Metadata.Name + "\nPath: ", i_Path);
                    }

                    return null;
                }
            }

            return extension;
        }

        /// <summary>
        /// The UID is derived only from author and name through CalculatePackageId, so it replaces
        /// any UID the manifest supplied. For this reason the same author and name always map to
        /// the same registry key.
        /// </summary>
        private static void updateExtensionUID(ExtensionData ext)
        {
            ext.UID = IxneVia.Client.CommonUtils.SharedFramework.Utils.CalculatePackageId(ext.BasicMetadata.Author, ext.BasicMetadata.Name);
            s_Logger.LogInfo("Calculated extension UID: {0}", ext.UID);
        }

        /// <summary>
        /// Checks run in order, and the first failure returns false. After the common metadata
        /// checks, TC apps and TC skins get no extra checks, web apps and skins get their own, and
        /// any other Data type passes.
        /// </summary>
        private static bool validateExtension(ExtensionData i_Ext, string i_Path, bool i_SuppressErrors = false)
        {
            if (!validateMetadataExistence(i_Ext, i_Path, i_SuppressErrors))
            {
                return false;
            }

            if (!validateBasicAttributesExistence(i_Ext, i_Path, i_SuppressErrors))
            {
                return false;
            }

            // TC Apps
            if (i_Ext.Data is TouchControlSettings)
            {
            }
            else if (i_Ext.Data is TouchControlSkinSettings)
            {
            }
            // Web apps, plugins in general
            else if (i_Ext.Data is WebAppSettings)
            {
                if (!validateWebAppSettings(i_Ext, i_Path, i_SuppressErrors))
                {
                    return false;
                }
            }
            // skins
            else if (i_Ext.Data is SkinSettings)
            {
                if (!validateSkinAppSettings(i_Ext, i_Path, i_SuppressErrors))
                {
                    return false;
                }
            }

            return true;
        }

        private static bool validateMetadataExistence(ExtensionData i_Ext, string i_Path, bool i_SuppressErrors)
        {
            // Extension, TCApp and Skin need the full Metadata section, and other types need only
            // BasicMetadata. Only the Extension type gets a dialog.
            if (i_Ext.Type == ExtensionType.Extension || i_Ext.Type == ExtensionType.TCApp || i_Ext.Type == ExtensionType.Skin)
            {
                if (i_Ext.Metadata == null)
                {
                    s_Logger.LogWarning("loaded extension doesn't have \"meta\"");
                    if (i_Ext.Type == ExtensionType.Extension && !i_SuppressErrors)
                    {
                        showError("mainfest.json must have \"meta\" section.\n\nPath: ", i_Path);
                    }

                    return false;
                }
            }
            else
            {
                if (i_Ext.BasicMetadata == null)
                {
                    if (!i_SuppressErrors)
                    {
                        s_Logger.LogWarning("loaded extension doesn't have \"meta\"");
                    }

                    return false;
                }
            }

            return true;
        }

        private static bool validateBasicAttributesExistence(ExtensionData i_Ext, string i_Path, bool i_SuppressErrors)
        {
            // Checks name, author, manifest_version, icon (only when full Metadata exists) and
            // data, in that order. The manifest_version check rejects only negative values, so 0
            // passes.
            if (String.IsNullOrEmpty(i_Ext.BasicMetadata.Name))
            {
                s_Logger.LogWarning("loaded extension doesn't have (or empty) \"name\" inside \"meta\" section");
                if (i_Ext.Type == ExtensionType.Extension && !i_SuppressErrors)
                {
                    showError("mainfest.json must have a value in \"name\" inside \"meta\" section.\n\nPath: ", i_Path);
                }

                return false;
            }

            if (String.IsNullOrEmpty(i_Ext.BasicMetadata.Author))
            {
                s_Logger.LogWarning("loaded extension doesn't have (or empty) \"author\" inside \"meta\" section");
                if (i_Ext.Type == ExtensionType.Extension && !i_SuppressErrors)
                {
                    showError("mainfest.json must have a value in \"author\" inside \"meta\" section\n\n:App name: " +
                              i_Ext.BasicMetadata.Name + "\nPath: ", i_Path);
                }

                return false;
            }

            if (i_Ext.ManifestVersion < 0)
            {
                s_Logger.LogWarning("loaded extension doesnt have (or smaller then 0) \"manifest_version\"");
                if (i_Ext.Type == ExtensionType.Extension && !i_SuppressErrors)
                {
                    showError("mainfest.json must have \"manifest_version\" with a positive value.\n\nApp name: " +
                              i_Ext.BasicMetadata.Name + "\nPath: ", i_Path);
                }

                return false;
            }

            if (i_Ext.Metadata != null && i_Ext.Metadata.Icon == null)
            {
                s_Logger.LogWarning("loaded extension have metadata but doesn't have required icon.");
                if (i_Ext.Type == ExtensionType.Extension && !i_SuppressErrors)
                {
                    showError("mainfest.json must have a valid icon file path.\n\nApp name: " + i_Ext.BasicMetadata.Name + "\nPath: ", i_Path);
                }

                return false;
            }

            if (i_Ext.Data == null)
            {
                s_Logger.LogWarning("loaded extension doesnt have \"data\"");
                if (i_Ext.Type == ExtensionType.Extension && !i_SuppressErrors)
                {
                    showError("mainfest.json must have \"data\" section.\n\nApp name: " + i_Ext.BasicMetadata.Name + "\nPath: ", i_Path);
                }

                return false;
            }

            return true;
        }

        private static bool validateSkinAppSettings(ExtensionData i_Ext, string i_Path, bool i_SuppressErrors)
        {
            SkinSettings skinData = (SkinSettings)i_Ext.Data;
            // Rejects a null Components or an empty ComponentsStrings. Each component must then be
            // one of six names, compared case-insensitively. For example, ["Dock", "sounds"]
            // passes, while ["dock", "menu"] fails on "menu" and stops there.
            if (skinData.Components == null || skinData.ComponentsStrings.Count == 0)
            {
                s_Logger.LogWarning("loaded skin doesnt have (or empty) \"components\" inside \"data\" section");
                if (!i_SuppressErrors)
                {
                    showError("mainfest.json must have a value in \"components\" inside \"data\" section.\n\nSkin name: " +
                              i_Ext.Metadata.Name + "\nPath: ", i_Path);
                }

                return false;
            }

            foreach (string component in skinData.ComponentsStrings)
            {
                if (!String.Equals(component, "dock", StringComparison.OrdinalIgnoreCase) &&
                    !String.Equals(component, "sounds", StringComparison.OrdinalIgnoreCase) &&
                    !String.Equals(component, "cursor", StringComparison.OrdinalIgnoreCase) &&
                    !String.Equals(component, "fps", StringComparison.OrdinalIgnoreCase) &&
                    !String.Equals(component, "windows", StringComparison.OrdinalIgnoreCase) &&
                    !String.Equals(component, "colors", StringComparison.OrdinalIgnoreCase))
                {
                    s_Logger.LogWarning(String.Format("loaded skin has an invalid component ({0}) inside its \"components\" section", component));
                    if (!i_SuppressErrors)
                    {
                        showError(String.Format("mainfest.json contains an invalid component ({0}) inside the \"components\" section.\n\nSkin name: {1} \nPath: ", component, i_Ext.Metadata.Name), i_Path);
                    }

                    return false;
                }
            }

            return true;
        }

        private static bool validateWebAppSettings(ExtensionData i_Ext, string i_Path, bool i_SuppressErrors)
        {
            WebAppSettings webData = (WebAppSettings)i_Ext.Data;
            // Requires a start_window, a non-empty windows map that contains it, and for each
            // window a file that exists relative to the extension folder. For example, with
            // start_window "main" and windows {"main": {file: "index.html"}}, <path>/index.html
            // must exist. The first failing window ends validation.
            if (String.IsNullOrEmpty(webData.StartWindow))
            {
                s_Logger.LogWarning("loaded extension doesnt have (or empty) \"start_window\" inside \"data\" section");
                if (!i_SuppressErrors)
                {
                    showError("mainfest.json must have a value in \"start_window\" inside \"data\" section.\n\nApp name: " +
                              i_Ext.Metadata.Name + "\nPath: ", i_Path);
                }

                return false;
            }

            if (webData.Windows == null || webData.Windows.Count == 0)
            {
                s_Logger.LogWarning("loaded extension doesnt have (or empty) \"windows\" inside \"data\" section");
                if (!i_SuppressErrors)
                {
                    showError("mainfest.json must have a value in \"windows\" inside \"data\" section.\n\nApp name: " +
                              i_Ext.Metadata.Name + "\nPath: ", i_Path);
                }

                return false;
            }

            if (!webData.Windows.ContainsKey(webData.StartWindow))
            {
                s_Logger.LogWarning("loaded extension doesnt have the value of \"start_window\" inside \"windows\" inside \"data\" section");
                if (!i_SuppressErrors)
                {
                    showError("mainfest.json must have a value in \"windows\" inside \"data\" section that corrisponds to \"start_window\" in \"data\" section.\n\nApp name: " +
                              i_Ext.Metadata.Name + "\nPath: ", i_Path);
                }

                return false;
            }

            foreach (KeyValuePair<string, ExtensionWindowData> window in webData.Windows)
            {
                string windowName = window.Key;
                ExtensionWindowData windowData = window.Value;
                if (string.IsNullOrEmpty(windowData.File))
                {
                    s_Logger.LogWarning("loaded extension window \"{0}\" doesnt have (or empty) \"file\"", windowName);
                    if (!i_SuppressErrors)
                    {
                        showError(String.Format("mainfest.json window \"{0}\" must have a value in \"file\" section.\n\nApp name: {1}\nPath: ", windowName, i_Ext.Metadata.Name), i_Path);
                    }

                    return false;
                }

                string windowFile = Path.Combine(i_Path, windowData.File);
                if (!File.Exists(windowFile))
                {
                    s_Logger.LogWarning("loaded extension file \"{0}\" in window \"{1}\" doesnt exist", windowData.File, windowName);
                    if (!i_SuppressErrors)
                    {
                        showError(String.Format("mainfest.json window \"{0}\" file name \"{1}\" doesnt exist.\n\nApp name: {2}\nPath:", windowName, windowData.File, i_Ext.Metadata.Name), i_Path);
                    }

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Deserializes the manifest with a custom version converter. The streaming context carries
        /// the folder path so that ParseData can resolve entries against it. There are two catch
        /// levels: the inner one covers ParseData failures while the object exists, and the outer
        /// one covers read and deserialization failures. A successful parse always comes back
        /// marked Installed, and any failure returns null after logging and saving the exception.
        /// </summary>
        internal static ExtensionData PrepareExtensionFromPath(string i_Path, bool i_SuppressErrors = false)
        {
            string manifestPath = Path.Combine(i_Path, "manifest.json");

            // Load and process manifest file
            try
            {
                s_Logger.LogInfo("Reading manifest json");
                string manifestText = File.ReadAllText(manifestPath);
                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    Converters = new List<JsonConverter> { new MyVersionJsonConverter() },
                    Context = new StreamingContext(StreamingContextStates.File, i_Path)
                };

                ExtensionData ext = JsonConvert.DeserializeObject<ExtensionData>(manifestText, settings);

                try
                {
                    ext.ParseData(settings.Context);
                    ext.InstallState = eInstallState.Installed;
                    return ext;
                }
                catch (Exception ex)
                {
                    s_Logger.LogError("Error loading manifest json information from file: {0}, Exception: {1}", manifestPath, ex.ToString());
                    // The dialog appears only for the Extension type when errors are not
                    // suppressed.
                    if (ext.Type == ExtensionType.Extension && !i_SuppressErrors)
                    {
                        showError("Invalid Json in manifest.json file.\n\nPath: ", i_Path);
                    }

                    // The raw manifest text is logged for diagnosis. A failed re-read is ignored
                    // and logs an empty string.
                    string errorMsg = "";
                    try
                    {
                        errorMsg = File.ReadAllText(manifestPath);
                    }
                    catch { }

                    s_Logger.LogError(errorMsg);

                    CrashExceptionsHandler.SaveException(ex, "Extensions", "0.85.199.0", null, null, null, "", null);
                    return null;
                }
            }
            catch (Exception ex)
            {
                // only show error when failed to parse manifest
                if (!String.IsNullOrEmpty(manifestPath) &&
                    !String.IsNullOrEmpty(ODKv2Manager.GetLocalExtensionPath()) &&
                    !manifestPath.Contains(ODKv2Manager.GetLocalExtensionPath()) &&
                    !i_SuppressErrors)
                {
                    showError("Invalid Json in manifest.json file.\n\nPath: ", i_Path);
                }

                s_Logger.LogError("Error loading manifest json information from file: {0}, Exception: {1}", manifestPath, ex.ToString());
                CrashExceptionsHandler.SaveException(ex, "Extensions", "0.85.199.0", null, null, null, "", null);
                return null;
            }
        }

        /// <summary>
        /// Always logs the message. With a link, it shows the message followed by the link, using
        /// the link text as both the URL and the label, opened in the OS browser through the link
        /// template. Without a link, it shows plain body text. No window opens when
        /// WindowsManagerBL is null. Callers in this class pass the extension path as the link.
        /// </summary>
        private static void showError(string i_Message, string i_Link = null)
        {
            s_Logger.LogWarning(i_Message + i_Link);

            MessageBoxContent_MessageWithLink content = null;
            if (i_Link != null)
            {
                //Create MessageBoxContent for notification
                content = new MessageBoxContent_MessageWithLink();
                content.TextBeforeLink = i_Message;
                content.LinkURL = i_Link;
                content.LinkText = i_Link;
                content.OpenLinkInDefaultOSBrowser = true;
            }

            MessageBoxWindowProperties notificationWindow = new MessageBoxWindowProperties
            {
                MessageIconType = eMessegeBoxIcon.Error,
                WindowTitle = "Error",
                MessageBodyText = (i_Link != null) ? null : i_Message, //if there's a link - send null
                MessageBodyContent = content, //if there's no link the send null
                ShowMessageBodyText = (i_Link == null), //if there's a link - don't show MessageBodyText
                ShowMessageBodyContent = (i_Link != null), //if there's a link - show the MessageBodyContent with the link
                ShowMessageTitle = false,
                ShowButtonLeft = false,
                ShowButtonRight = true,
                CloseWindowOnLeftButtonClicked = true,
                ButtonRightText = "OK",
                CallbackCloseButtonClicked = null,
                CallbackRightButtonClicked = null,
                LostFocusCancelsMessagebox = false,
                WindowStartupLocation = eMessegeBoxWindowStartupLocation.CenterSelectedWindow
            };

            //If there is a link - set special template, otherwise normal template
            if (i_Link != null)
            {
                notificationWindow.MessageBodyContentTemplateKey = "TemplateCommonMessageBoxData_MessageWithLink";
            }

            if (LoginSession.Instance.WindowsManagerBL != null)
            {
                LoginSession.Instance.WindowsManagerBL.DoOpenNotificationWindow(notificationWindow, eWindowID.WindowID_Common_MessageBox);
            }
        }
        #endregion

        #region Update checker

        /// <summary>
        /// Starts one background pass unless one is already running, in which case the call returns
        /// without invoking i_Callback. The callback runs on the background thread once every
        /// download has been requested. Because downloads are asynchronous, installs may still be
        /// in progress at that point.
        /// </summary>
        public void CheckForUpdates(System.Action i_Callback)
        {
            if (m_UpdateThread != null)
            {
                // Already updating
                return;
            }

            ParameterizedThreadStart checkForUpdatesDelegate = new ParameterizedThreadStart(checkForUpdates);
            m_UpdateThread = new Thread(checkForUpdatesDelegate);
            m_UpdateThread.IsBackground = true;
            m_UpdateThread.Start(i_Callback);
        }

        private void checkForUpdates(object i_Arg)
        {
            ExtensionData[] extensions = GetExtensions();
            foreach (var extensionData in extensions)
            {
                updateExtension(extensionData);
            }

            // Cleared before the callback runs, so the callback itself can start another check.
            m_UpdateThread = null;
            ((System.Action)i_Arg).Invoke();
        }

        /// <summary>
        /// Skips unpacked extensions, and skips Extension and Skin types while a game is being
        /// played. Other types proceed regardless. No version comparison happens here:
        /// PackageInfoUpdated filters by version before calling, while checkForUpdates passes every
        /// visible extension, and a missing package info ends in DownloadAndInstallPackageAsync's
        /// null check.
        /// </summary>
        private void updateExtension(ExtensionData i_ExtensionData)
        {
            if (i_ExtensionData.IsUnpacked == true)
            {
                // don't update unpacked
                return;
            }

            // Update extensions / skins only if there is no game running at the moment
            if (i_ExtensionData.Type == ExtensionType.Extension || i_ExtensionData.Type == ExtensionType.Skin)
            {
                bool gameIsRunning = LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame() != null;

                //if game is running return
                if (gameIsRunning)
                {
                    return;
                }
            }

            PackageInfo pInfo = LoginSession.Instance.PackageUpdateDataManager.GetPackageInfo(i_ExtensionData.UID);
            DownloadAndInstallPackageAsync(pInfo, i_ExtensionData.IsEnabled);
        }

        /// <summary>
        /// Returns silently, without calling i_Callback, when there is no package info or no App
        /// file. On download, the package is installed with the UID test skipped so it can replace
        /// an installed copy, its enabled state is set, and it is registered. The callback then
        /// receives (true, UID, NONE). Any exception is reported as (false, message,
        /// FAILED_CREATING_NEW_EXTENSION). No download-failure handler is passed here.
        /// </summary>
        public void DownloadAndInstallPackageAsync(PackageInfo i_PackageInfo, bool i_Enable, SuccessAndDataCallback i_Callback = null)
        {
            if (i_PackageInfo == null ||
                !i_PackageInfo.Files.ContainsKey(ePackageFileType.App))
            {
                return;
            }

            ODKv2PackageDownloadHelper.Instance.DownloadPackageFileAsync(i_PackageInfo.Files[ePackageFileType.App],
                (pkgFileInfo, file) =>
                {
                    try
                    {
                        ExtensionData extData = InstallExtensionFromPath(file.FullName, true);
                        extData.IsEnabled = i_Enable;

                        RegisterExtension(extData);

                        if (i_Callback != null)
                        {
                            i_Callback(true, extData.UID, (int)eInstallationDialogError.NONE);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (i_Callback != null)
                        {
                            i_Callback(false, ex.Message, (int)eInstallationDialogError.FAILED_CREATING_NEW_EXTENSION);
                        }
                    }
                });
        }

        /// <summary>
        /// Lookup order is UID, then access name, then the legacy-ID mapping. For example, a mapped
        /// legacy ID returns the entry of its new UID, while an ID mapped to null returns null.
        /// Reads happen without the registry lock, and a null i_UID makes the Dictionary throw
        /// ArgumentNullException.
        /// </summary>
        public ExtensionData GetExtension(string i_UID)
        {
            ExtensionData ret;
            string newUID;

            if (! m_Extensions.TryGetValue(i_UID, out ret))
                // didn't find an extension with this UID,
                if (!m_ExtensionsByAccessNames.TryGetValue(i_UID, out ret))
                    // also didn't find an extension with this UID as an access name,
                    if (OldToNewPackageIdMapping.TryGetValue(i_UID, out newUID) && newUID != null)
                        // But we DID find an extension whose UID is mapped to the UID we received
                        m_Extensions.TryGetValue(newUID, out ret);
            return ret;
        }

        /// <summary>
        /// Resolves a relative resource path under the extension's folder, or under the current
        /// directory when PathOnDisk is empty. It returns null for an unknown UID, for a path that
        /// escapes the folder such as "../other/file", or for a missing file. The caller owns and
        /// must dispose the returned stream.
        /// </summary>
        public Stream GetExtensionResourceStream(string i_UID, string i_Path)
        {
            ExtensionData ext;
            if (!m_Extensions.TryGetValue(i_UID, out ext))
            {
                return null;
            }

            string basePath = Path.GetFullPath(string.IsNullOrEmpty(ext.PathOnDisk) ? "." : ext.PathOnDisk);
            string fullPath = Path.GetFullPath(Path.Combine(basePath, i_Path));
            if (!isPathInsideFolder(fullPath, basePath))
            {
                return null;
            }

            if (!File.Exists(fullPath))
            {
                return null;
            }

            return File.OpenRead(fullPath);
        }

        private static bool isPathInsideFolder(string i_FullPath, string i_FullBasePath)
        {
            // Appending a separator keeps sibling folders with a shared prefix apart: base
            // "C:\apps\abc" does not match "C:\apps\abcdef\x". A path equal to the base folder
            // itself also fails. The comparison ignores case.
            string baseWithSeparator = i_FullBasePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return i_FullPath.StartsWith(baseWithSeparator, StringComparison.OrdinalIgnoreCase);
        }
        #endregion
    }
}
