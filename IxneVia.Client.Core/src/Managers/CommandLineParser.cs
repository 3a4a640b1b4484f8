/*
 * Turns the process's command-line tokens into static flags and values on LoginSession, then acts
 * on them later: installing, uninstalling and launching apps, opening store, settings, packages
 * and testing windows, and handling web-store install links. ApplyCommandLineArguments reads the
 * tokens first, and each call to ApplyCommandLineArgument reports how many tokens it consumed. Two
 * entry points then act on the stored state. One runs once the dock is ready and handles the
 * single install or uninstall request. The other takes a CommandLineModel and handles everything
 * else in a fixed order, with some branches ending it early. Handlers clear or reset several of
 * the LoginSession values they consume so a later call does not repeat the action, and UI work is
 * queued through RunOnGUI.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Newtonsoft.Json;
using Ixnevia.Extensions;
using Ixnevia.ODK.Common.ODKv2API;
using IxneVia.BL.Interfaces.OWCommandLine;
using IxneVia.BL.Interfaces.Service;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.BL.ODKv2.Managers.DataManager;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Helper;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.DTOs;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.Core.Controls;
using IxneVia.Client.Core.Data;
using IxneVia.Client.Core.Facades;
using IxneVia.Client.Core.Managers.FirstRun;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.Core.ODKv2.Extensions;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Windows;
using ExtensionData = IxneVia.Client.BL.ODKAdapters.ExtensionData;

namespace IxneVia.Client.Core.Managers
{
    public static class CommandLineParser
    {
        /// <summary>
        /// Expression-bodied, so each access reads the current AppCenter and LoginSession
        /// singletons again instead of caching a reference taken at type load.
        /// </summary>
        private static ODKv2ExtensionManager ExtensionManager => AppCenter.Instance.ExtensionManager;
        private static ExtensionDataManager ExtensionDataManager => LoginSession.Instance.ExtensionDataManager;
        private static IxneVia.BL.Interfaces.Services.ISettingsService SettingsManager => LoginSession.Instance.SettingsManager;

        /// <summary>
        /// Single logger shared by every handler here; most handlers catch their exceptions and
        /// only log them through it.
        /// </summary>
        private static readonly CommonUtils.Logging.ILogger s_Logger = LogHelper.GetLogger(includeRepository: false);

        /// <summary>
        /// Acts on the install and uninstall values stored by ApplyCommandLineArgument; the install
        /// branch runs before the uninstall branch when both are set. When silent is true, the
        /// closing interaction notification is skipped.
        /// </summary>
        public static void HandleCommandLineArgumentsAfterDockReady(bool silent)
        {
            if (LoginSession.CommandLineArgumentInstallAddIn != null)
            {
                // When started by the installer, the partner ID is initialised before the install
                // begins.
                if (LoginSession.CommandLineArgumentLaunchedFromInstaller)
                {
                    SettingsBL.StaticGeneral.InitPartnerID();
                }
                // handleCommandLineInstall clears CommandLineArgumentInstallAddIn itself, so a
                // second call to this method does not install again.
                handleCommandLineInstall();
            }

            if (LoginSession.CommandLineArgumentUninstallAddIn != null)
            {
                handleCommandLineIUninstall();
            }

            if (!silent)
            {
                UnsupportedMachineHelper.OnIxneviaInteraction();
            }
        }

        /// <summary>
        /// Handles the model's requests in order: uninstall-all, comma-separated uninstalls, a
        /// runtime app folder, a web-store install link, the app launch, then store page, testing
        /// platform, TeamSpeak, post-update settings and packages page. Only two steps end the
        /// method early.
        /// </summary>
        public static void HandleCommandLineArgumentsRegardlessOfDockReadiness(CommandLineModel commandLine)
        {
            // Uninstall-all returns at once, so no launch or window request in the same command
            // line is processed.
            if (commandLine.UninstallAllAppsWithWindow)
            {
                UnInstallAllApps();
                return;
            }

            if (!string.IsNullOrEmpty(commandLine.UninstallMultipleApps))
            {
                try
                {
                    // For example "a,b" uninstalls a, then b. Each call catches its own
                    // exceptions, so one failing app does not stop the rest. The outer catch only
                    // covers what escapes the split and iteration.
                    commandLine.UninstallMultipleApps.Split(',').ForEach(app =>
                    {
                        HandleCommandLineUninstallApp(app);
                    });
                } catch
                {
                    // Do nothing
                }
            }
            
            if (!string.IsNullOrEmpty(commandLine.RuntimeAppDir))
            {
                HandleRuntimeApp(commandLine.RuntimeAppDir);
            }

            // A handled web-store link replaces the normal launch flow; when it returns true, the
            // later steps in this method are skipped.
            if (HandleWebStoreLaunchEvent(commandLine))
            {
                return;
            }

            // The app ID from -launchapp (LaunchAppData.appId) takes precedence over the model's
            // Launchapp value.
            var launchAppId = LoginSession.CommandLineArgumentLaunchAppData?.appId ?? commandLine?.Launchapp;
            var shouldSkipCommandlineAppLaunch = FirstRunManager.ShouldSkipCommandlineAppLaunch(launchAppId);
            if (shouldSkipCommandlineAppLaunch)
            {
                //If we're supressing this launch, we would like to remember this happened in order to trigger it later
                LoginSession.CommandLineDidSkipLaunchApp = true;
            }

            if (!shouldSkipCommandlineAppLaunch)
            {
                // When the model has no Origin, the fallback parameters mark the caller as the
                // command line and pass along the -from-desktop or -from-startmenu origin string,
                // if one was set.
                var args = CreateLaunchParametersFromCommandLine(commandLine) ?? new LaunchAppParameters {Origin = LaunchAppParameters.OriginCaller.CommandLine, Parameter = LoginSession.CommandLineArgumentLaunchAppData?.origin};

                RunOnGUI.RunGUIAsyncWithError(() =>
                {
                    // If LaunchApp reports failure, the app's dock button (ID "Extension_" plus
                    // the app ID) is scrolled into view and clicked as a fallback, and any splash
                    // screen for the app is closed.
                    if (!ExtensionManager.LaunchApp(launchAppId, args))
                    {
                        s_Logger.LogWarning($"Error launching app {launchAppId}");
                        var exButton = ApplicationDataManager.Instance.ApplicationModel.DockButtonsManager.GetButton($"Extension_{launchAppId}");
                        exButton?.BringIntoView();
                        exButton?.SimulateClickEvent();

                        IxneviaCommonUtils.CloseSplashScreen(launchAppId);
                    }

                    // Cleared after the attempt, whether it succeeded or not, so a later call does
                    // not reuse the stored app ID or origin.
                    LoginSession.CommandLineArgumentLaunchAppData = null;

                    UnsupportedMachineHelper.OnIxneviaInteraction();
                }, DispatcherPriority.Normal, showError: false);
            }

            if (LoginSession.CommandLineArgumentLaunchAppIdStorePage != null)
            {
                LoginSession.Instance.IxneviaStoreAdapter.OpenStoreOneAppPage(LoginSession.CommandLineArgumentLaunchAppIdStorePage);
            }

            if (LoginSession.CommandLineArgumentTestingPlatformEnabled)
            {
                RunOnGUI.RunGUIAsync(() =>
                {
                    try
                    {
                        // throwError is false and any exception is swallowed, so a failure to open
                        // the window does not stop the flag reset below.
                        ViewModels.WindowsManager.Instance.OpenWindow(typeof(WindowTestingPlatform), throwError: false);
                    } catch
                    {
                        //doNothing!
                    }

                    // Reset inside the queued action, so the window opens once per flag set.
                    LoginSession.CommandLineArgumentTestingPlatformEnabled = false;
                }, DispatcherPriority.Normal, showError: false);
            }

            if (LoginSession.CommandLineArgumentTSOverlay)
            {
                // Show ixnevia and open TS app.
                RunOnGUI.RunGUIAsync(() =>
                {
                    s_Logger.LogInfo("Show Ixnevia from TeamSpeak launcher - open TS app.");
                    AppCenter.Instance.InstallAndOrShowTeamSpeak();
                }, DispatcherPriority.Normal, showError: false);
            }

            if (LoginSession.LaunchSettingsAppPostUpdate)
            {
                // Opens the settings About tab at the "post_update" anchor, then clears the flag
                // so it shows only once.
                SettingsAppFacade.OpenAboutTab(origin: LaunchAppParameters.OriginCaller.Tray, anchor: "post_update");
                LoginSession.LaunchSettingsAppPostUpdate = false;
            }

            if (IxneviaCommandLine.ForCurrentProcess.OpenPackagesPostUpdate)
            {
                PackagesPageHostDummy.OpenPackagesPage();
            }
        }

        /// <summary>
        /// Parse and handle launch command sent to protocalized URL,
        /// which occurs when trying to install an app on WebStore
        /// </summary>
        /// <param name="commandLine"></param>
        /// <returns>bool that indicates if the launch commad contains web store launch event</returns>
        private static bool HandleWebStoreLaunchEvent(CommandLineModel commandLine)
        {
            // Any failure, including the deliberate throw below, is logged and reported as false.
            // The caller then carries on with the normal launch flow.
            try
            {
                if (commandLine.AppLaunchParamerters != null &&
                    commandLine.AppLaunchParamerters.Contains("ixnevia://install"))
                {
                    // Surrounding double quotes are trimmed before parsing. Both the app ID and a
                    // non-empty query string are needed to continue.
                    ParseLaunchCommand(commandLine.AppLaunchParamerters.Trim('"'), out var appId, out var queryParams);
                    if (string.IsNullOrEmpty(appId) || string.IsNullOrEmpty(queryParams))
                    {
                        throw new Exception($"Error obtaining launch command params {commandLine.AppLaunchParamerters}");
                    }

                    var urlParams = URLParams.GetParamsFromQueryString(queryParams);
                    // A null data manager or unknown extension counts as not installed, so the
                    // install path is taken.
                    if (!(ExtensionDataManager?.GetExtension(appId)?.IsInstalled ?? false))
                    {
                        // The URL parameters are saved as JSON under a per-app key before the
                        // install starts, so they are already stored when the install completes.
                        SettingsManager?.GenericSettings.Put(GenericSettingKeys.UrlParamsWithExtensionKey(appId),
                            JsonConvert.SerializeObject(urlParams));
                        var installData = new InstallPackageData
                        {
                            RequestingUID = appId,
                            Source = AppInstallationSource.App
                        };

                        // After a successful download and install, the callback auto-launches the
                        // app with the same InstallPackageData.
                        ExtensionManager.DownloadAndInstallExtension(appId, AppType.Desktop,
                            HandleDownloadAndInstallCallback(appId, installData),
                            false, false, true, installData);
                    }
                    else
                    {
                        ExtensionManager.LaunchApp(appId);
                    }

                    // Email hashes are taken from the link's hash parameters and stored on the
                    // session whether the app was installed or launched.
                    var emailHashes = EmailHasher.GetHashesObject(urlParams?.HashParams);
                    if (emailHashes != null)
                    {
                        LoginSession.Instance.SetWebStoreEmailHashes(emailHashes);
                    }

                    return true;
                }

                return false;
            }
            catch (Exception exception)
            {
                s_Logger.LogError("Error handling webStore launch event", exception);
                return false;
            }
        }

        private static void ParseLaunchCommand(string cmdParams, out string appId, out string queryParams)
        {
            try
            {
                var uri = new Uri(cmdParams.Substring(1));
                appId = uri.Segments[1];
                // With no query, Query is empty and Substring(1) throws; the catch below then sets
                // both outputs to null.
                queryParams = uri.Query.Substring(1);
            }
            catch (Exception exception)
            {
                // Both outputs are null on any failure; HandleWebStoreLaunchEvent treats that as
                // an error.
                appId = null;
                queryParams = null;
                s_Logger.LogErrorEx("Error parsing ", exception);
            }
        }

        /// <summary>
        /// Builds extension data from a local folder, loads and enables it, then launches it by its
        /// UID. Any failure along the way is logged and stops the remaining steps.
        /// </summary>
        private static void HandleRuntimeApp(string runtimeAppDir)
        {
            try
            {
                var extensionDataManager = LoginSession.Instance.ExtensionDataManager;
                var appData = ExtensionWebappRuntime.CreateExtensionData(runtimeAppDir);
                extensionDataManager.LoadExtension(appData, false, false, false);
                extensionDataManager.EnableExtension(appData, true);
                AppCenter.Instance.ExtensionManager.LaunchApp(appData.UID);

            } catch (Exception exception) {
                s_Logger.LogErrorEx("Failed to load runtime app @ " + runtimeAppDir, exception);
            }
        }

        /// <summary>
        /// Runs each user-installed app's uninstall window at the same time. Apps that can only
        /// uninstall themselves are tracked separately, because the client's own silent uninstaller
        /// runs only after they are gone.
        /// </summary>
        private static void UnInstallAllApps()
        {
            var exts = LoginSession.Instance.ExtensionDataManager.GetUserInstalledExtensions();
            // Built from the same list passed to the uninstall loop, so the Contains check below
            // matches those same entries.
            var selfUninstallApps = exts.Where(ext => ext.UID.IsSelfUninstallOnly()).ToList();

            RunOnGUI.RunGUIAsyncWithError(async () =>
            {
                try
                {
                    // The windows run concurrently; Task.WhenAll finishes when all of them
                    // complete, and one failing does not cancel the others.
                    await Task.WhenAll(exts.Select(async ext =>
                    {
                        await Odkv2ExtensionCleaner.RunAppUninstallWindow(AppCenter.Instance.ExtensionManager.GetExtension(ext.UID), true, selfUninstallApps.Contains(ext));
                    }));
                }
                catch
                {
                    // Tolerate errors, we may be in a process or some other state where this happens non deterministically.
                }

                // With no self-uninstalling apps, the client shuts down silently with reason
                // UserTerminated and its uninstaller is not started from here.
                if (selfUninstallApps.Count == 0)
                {
                    LoginSession.Instance?.InvokeIxneviaShutdown(shutdownSilent: true, shutdownReason: ShutdownReason.UserTerminated);
                    return;
                }

                s_Logger.LogInfo("Self-uninstalling apps detected during client uninstall");
                // Waits one second, then checks again on the GUI thread whether every
                // self-uninstalling app now reports IsInstalled false.
                await Task.Delay(1000);

                RunOnGUI.RunGUIAsyncWithError(() =>
                {
                    // The silent uninstaller runs only when every self-uninstalling app reports
                    // not installed; otherwise nothing more happens beyond the log entry.
                    if (selfUninstallApps.All(app => !app.IsInstalled))
                    {
                        s_Logger.LogInfo("All self-uninstalling apps removed, run uninstall");
                        AppUninstallHelper.RunUninstallerWithSilentUninstall();
                    }
                    else
                    {
                        s_Logger.LogInfo("Self-uninstalling apps still remain");
                    }
                }, showError: false);
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Returns null when there is no model or it has no Origin, so the caller uses its default
        /// parameters. Otherwise the origin string becomes an OriginCaller and the raw launch
        /// parameters are URL-encoded into Parameter.
        /// </summary>
        private static object CreateLaunchParametersFromCommandLine(CommandLineModel commandLine)
        {
            if (commandLine == null)
            {
                return null;
            }
            if (string.IsNullOrEmpty(commandLine.Origin))
            {
                return null;
            }
            return new LaunchAppParameters
            {
                Origin = new LaunchAppParameters.OriginCaller(commandLine.Origin),
                Parameter = HttpUtility.UrlEncode(commandLine.AppLaunchParamerters)
            };
        }

        /// <summary>
        /// The install value is either a path to an existing package file or an extension ID to
        /// download. A campaign token and a URL-decoded app channel are applied to the install. The
        /// finally block clears the install value even when a step throws.
        /// </summary>
        private static void handleCommandLineInstall()
        {
            try
            {
                string commandLine = LoginSession.CommandLineArgumentInstallAddIn;
                string campaignToken = LoginSession.CommandLineArgumentCampaignToken;
                string appChannel = HttpUtility.UrlDecode(LoginSession.CommandLineArgumentAppChannel);
                // A campaign token without an app to install is only logged; the token is not
                // registered.
                if (commandLine == null)
                {
                    if (!string.IsNullOrEmpty(campaignToken))
                    {
                        s_Logger.LogError($"Received campaign token {campaignToken} but no app to install");
                    }

                    return;
                }

                if (!string.IsNullOrEmpty(campaignToken))
                {
                    // The token is registered before the dock is shown and the install starts.
                    LoginSession.Instance.CampaignManager.AddPublicCampaignToken(campaignToken, true);
                }

                AppCenter.Instance.StartShowDock(true);

                // don't continue install for next runs after window is reopened
                LoginSession.CommandLineArgumentInstallAddIn = null;

                // URL parameters and the app-channel settings are saved under the install value
                // (path or ID) before the install begins.
                HandleCommandlineUrlParams(commandLine);
                LoginSession.Instance.NewSettingManager.SetExtensionSettings(commandLine, new GeneralExtensionSettings
                {
                    AppChannel = appChannel
                });
                // An existing file path means a local package. It is installed on a thread-pool
                // task, and failures there are logged as warnings instead of reaching the caller.
                if (File.Exists(commandLine))
                {
                    Task.Run(() =>
                    {
                        try
                        {
                            s_Logger.LogInfo("Installing OPK from: " + commandLine);
                            string uid = null;
                            LoginSession.Instance.ExtensionDataManager.InstallAndRegisterExtension(commandLine, false, out uid);
                            s_Logger.LogInfo("Installed OPK from: " + commandLine);
                            // Auto-launch happens only when the install reported a UID, and uses
                            // the CrxExtract source.
                            if (!string.IsNullOrEmpty(uid))
                            {
                                Odkv2ExtensionAutoLauncher.AutoLaunchInstalledApp(uid, new InstallPackageData { Source = AppInstallationSource.CrxExtract});
                            }
                        }
                        catch (Exception exception)
                        {
                            s_Logger.LogWarningEx("Error while installing OPK from path: " + commandLine, exception);
                        }
                    });
                }
                else
                {
                    // A value that is not an existing file is treated as an extension ID: it is
                    // downloaded as a desktop app and auto-launched only when the callback reports
                    // success.
                    var installData = new InstallPackageData {Source = AppInstallationSource.App };
                    AppCenter.Instance.ExtensionManager.DownloadAndInstallExtension(commandLine, AppType.Desktop,
                        (success, data, errorCode) =>
                        {
                            if (!success)
                            {
                                return;
                            }

                            Odkv2ExtensionAutoLauncher.AutoLaunchInstalledApp(commandLine, installData);
                        }, false, false, true, installData);
                }
            }
            finally
            {
                LoginSession.CommandLineArgumentInstallAddIn = null;
            }
        }

        /// <summary>
        /// Saves the parameters parsed from -urlparams as JSON under a key derived from the
        /// extension ID. A null or empty set saves nothing.
        /// </summary>
        private static void HandleCommandlineUrlParams(string extensionID)
        {
            var urlParams = LoginSession.CommandLineArgumentUrlParams;
            if (urlParams == null || urlParams.IsEmpty())
            {
                return;
            }

            LoginSession.Instance.SettingsManager.GenericSettings.Put(GenericSettingKeys.UrlParamsWithExtensionKey(extensionID), JsonConvert.SerializeObject(urlParams));
        }

        /// <summary>
        /// Uninstalls the app given by -uninstallapp. The add-in uninstaller is skipped and errors
        /// are suppressed.
        /// </summary>
        private static void handleCommandLineIUninstall()
        {
            try
            {
                s_Logger.LogInfo("Silent uninstall app: " + LoginSession.CommandLineArgumentUninstallAddIn);
                var UID = LoginSession.CommandLineArgumentUninstallAddIn;
                AppCenter.Instance.ExtensionManager.UninstallExtensionByUid(UID, skipAddInUninstaller: true,
                    packageType: null, skipError: true, skipELT: false);
                // Reached only when the uninstall call returns without throwing. If it throws, the
                // stored value stays as it was and the warning is logged.
                LoginSession.CommandLineArgumentUninstallAddIn = string.Empty;
            }
            catch (Exception exception)
            {
                s_Logger.LogWarningEx("Error while uninstall app from path: " + LoginSession.CommandLineArgumentUninstallAddIn, exception);
            }
        }

        /// <summary>
        /// Same uninstall call as above, for one ID from a comma-separated list. Errors are logged
        /// per app so the list keeps going.
        /// </summary>
        private static void HandleCommandLineUninstallApp(string extensionId)
        {
            try
            {
                s_Logger.LogInfo("Silent uninstall app: " + extensionId);
                AppCenter.Instance.ExtensionManager.UninstallExtensionByUid(extensionId, skipAddInUninstaller: true,
                    packageType: null, skipError: true, skipELT: false);
            }
            catch (Exception exception)
            {
                s_Logger.LogWarningEx("Error while uninstall app from path: " + extensionId, exception);
            }
        }

        public static void ApplyCommandLineArguments(string[] i_Args)
        {
            if (i_Args.Length == 0)
            {
                return;
            }

            // Each call returns how many tokens it consumed, 1 or 2. For example,
            // ["-silent","-launchapp","abc","-firstrun"] visits index 0 (+1), index 1 (+2,
            // consuming "abc"), then index 3 (+1).
            for (var i = 0; i < i_Args.Length; i += ApplyCommandLineArgument(i_Args, i))
            {
            }
        }

        /// <summary>
        /// Returns 2 when a switch stored the following token as its value, otherwise 1. The first
        /// switch matches exact case only; the next two match the lowercased token, so
        /// "-ForceOverlay" and "-forceoverlay" behave the same.
        /// </summary>
        public static int ApplyCommandLineArgument(string[] i_Args, int i_Index)
        {
            var currArgument = i_Args[i_Index];
            var hasArgument = i_Args.Length > i_Index + 1;
            // With no following token, argValue is the literal "empty". Value switches check
            // hasArgument before storing, so "empty" mostly appears only in log text.
            var argValue = hasArgument ? i_Args[i_Index + 1] : "empty";

            var validArgument = true;
            switch (currArgument)
            {
                case "NO_OVERLAY":
                    LoginSession.CommandLineArgumentOverlayDisabled = true;
                    s_Logger.LogVerbose("Commandline attribute - NO_OVERLAY - Disabling overlay");
                    break;

                case "SKPUPD":
                    LoginSession.CommandLineArgumentSkipMandatoryUpdate = true;
                    s_Logger.LogVerbose("Commandline attribute - SKPUPD - Skipping mandatory update");
                    break;

                case "-ixneviasilent":
                case "-silent":
                    s_Logger.LogVerbose("Commandline attribute - Silent - Loading ixnevia silently");
                    LoginSession.CommandLineArgumentStartSilent = true;
                    break;
                
                case "-BetaMan":
                    s_Logger.LogVerbose("Commandline attribute - BetaMan - access to beta features & beta updates");
                    LoginSession.CommandLineArgumentBetaMan = true;
                    break;

                case "-BetaMan2":
                    s_Logger.LogVerbose("Commandline attribute - BetaMan - access to beta features & beta updates 2");
                    LoginSession.CommandLineArgumentBetaMan2 = true;
                    break;

                case "-BetaMan2DisableAutoUpdate":
                    s_Logger.LogVerbose($"Commandline attribute - BetaMan2DisableAutoUpdate - access to beta features & beta updates 2, auto-update is disabled");
                    LoginSession.CommandLineArgumentBetaMan2DisableAutoUpdate = true;
                    break;
                
                case "-forceupdate":
                    s_Logger.LogVerbose("Commandline attribute - forceupdate - program will run in force update mode");
                    LoginSession.CommandLineArgumentForceUpdate = true;
                    break;

                case "-DisableBlackList":
                    s_Logger.LogVerbose("Commandline attribute - DisableBlackList - Skip blacklist process detection");
                    LoginSession.CommandLineArgumentDisableBlackList = true;
                    break;

                case "-SyncGameList":
                    s_Logger.LogVerbose("Commandline attribute - SyncGameList");
                    if (!hasArgument)
                    {
                        break;
                    }

                    LoginSession.CommandLineArgumentSyncGameListPassword = argValue;
                    // Consumes both the switch and its value.
                    return 2;

                case "-frominstaller":
                    s_Logger.LogVerbose(
                        "Commandline attribute --frominstaller - started from installer and thus elevated - will try to set updater service permissions.");
                    LoginSession.CommandLineArgumentLaunchedFromInstaller = true;
                    break;

                case "-testserverlogging":
                    LoginSession.CommandLineArgumentTestServerLogging = true;
                    break;

                case "-firstrun":
                    LoginSession.CommandLineArgumentFirstRun = true;
                    break;

                default:
                    validArgument = false;
                    break;
            }

            // A token matched by the exact-case switch ends here; the lowercase switches below are
            // not consulted.
            if (validArgument)
            {
                return 1;
            }

            currArgument = currArgument.ToLowerInvariant();

            validArgument = true;
            switch (currArgument)
            {
                // Stores the next token, lowercased, as the overlay process name and consumes it.
                // Without a next token it counts as one token.
                case "-forceoverlay":
                    if (i_Args.Length <= i_Index + 1)
                    {
                        break;
                    }

                    s_Logger.LogVerbose("Commandline attribute - Force overlay process - " + i_Args[i_Index + 1]);
                    LoginSession.CommandLineArgumentOverlayProcess = i_Args[i_Index + 1].ToLower();
                    return 2;

                case "-localizable":
                    s_Logger.LogVerbose("Commandline attribute - Localizable - Show all language available");
                    LoginSession.CommandLineArgumentLocalizable = true;
                    break;

                case "-wait_for_exit":
                    s_Logger.LogVerbose("Commandline attribute - Game Is Running - Start smoothly not to interfere game process");
                    LoginSession.CommandLineArgumentStartWhileGameIsRunning = true;
                    break;

                case "-tsoverlay":
                    s_Logger.LogVerbose("Commandline attribute - TSOverlay");
                    LoginSession.CommandLineArgumentTSOverlay = true;
                    break;
                
                case "-tp":
                    s_Logger.LogVerbose("Commandline attribute - TestingPlatform - testing platform is enabled");
                    LoginSession.CommandLineArgumentTestingPlatformEnabled = true;
                    break;

                case "-forcestartuperror":
                    s_Logger.LogVerbose("Commandline attribute - Force Startup Error - will show overlay error message on startup");
                    LoginSession.CommandLineArgumentForceStartupError = true;
                    break;

                case "-restartattempt":
                    s_Logger.LogVerbose("Commandline attribute - Restart Attempt Counter");
                    // Parses the following token as an integer count. This case returns 1, so that
                    // token is visited again on the next loop step.
                    LoginSession.CommandLineArgumentRestartAttemptCount = int.Parse(argValue);
                    break;

                case "-crash-on-startup":
                    AppCenter.Instance.SimulateCrashOnStartup = true;
                    break;
                    
                default:
                    validArgument = false;
                    break;
            }

            if (validArgument)
            {
                return 1;
            }

            // The lowercased token is checked against value-carrying switches. A token that
            // matches nothing here still falls through to the final return of 1.
            switch (currArgument)
            {
                case "-installapp":
                    s_Logger.LogVerbose($"Commandline attribute - Install App: '{argValue}'");
                    if (!hasArgument)
                    {
                        break;
                    }

                    LoginSession.CommandLineArgumentInstallAddIn = argValue;
                    return 2;

                case "-uninstallapp":
                    s_Logger.LogVerbose($"Commandline attribute - Uninstall App: '{argValue}'");
                    if (!hasArgument)
                    {
                        break;
                    }

                    LoginSession.CommandLineArgumentUninstallAddIn = argValue;
                    return 2;

                case "-install-opk":
                    s_Logger.LogVerbose($"Commandline attribute - Install OPK '{argValue}'");
                    // Joins every remaining token with spaces, so a path split on spaces is
                    // rebuilt. For example, "-install-opk","C:\My","Apps\x.opk" gives "C:\My
                    // Apps\x.opk". Only two tokens are counted as consumed, so the loop still
                    // visits the later ones.
                    for (int i = i_Index + 2; i < i_Args.Length; i++)
                    {
                        argValue += " " + i_Args[i];
                    }

                    if (!hasArgument)
                    {
                        break;
                    }

                    LoginSession.CommandLineArgumentInstallAddIn = argValue;
                    return 2;

                case "-servertesting":
                    s_Logger.LogVerbose($"Commandline attribute - Server Testing: value '{argValue}'");
                    if (!hasArgument)
                    {
                        break;
                    }

                    LoginSession.CommandLineArgumentServerTesting = argValue;
                    return 2;
                
                case "-simulateversion":
                    s_Logger.LogVerbose($"Commandline attribute - Simulating Version: value '{argValue}'");
                    if (!hasArgument)
                    {
                        break;
                    }

                    // Overwrites the session's current version string with the given value.
                    LoginSession.CurrentVersion = argValue;
                    return 2;

                case "-launchgame":
                    s_Logger.LogVerbose($"Commandline attribute - Launch Game: value '{argValue}'");
                    if (!hasArgument)
                    {
                        break;
                    }

                    LoginSession.CommandLineArgumentLaunchGameId = argValue;
                    return 2;
                    
                case "-launchapp":
                    s_Logger.LogVerbose($"Commandline attribute - Launch App: value '{argValue}'");
                    if (!hasArgument)
                    {
                        break;
                    }

                    // A new object replaces any earlier one, so a -from-desktop or -from-startmenu
                    // origin given before -launchapp is discarded.
                    LoginSession.CommandLineArgumentLaunchAppData = new LoginSession.CMLaunchAppData{appId = argValue};
                    return 2;

                case "-launchappstorepage":
                    s_Logger.LogVerbose($"Commandline attribute - Launch One App Page: value '{argValue}'");
                    if (!hasArgument)
                    {
                        break;
                    }

                    LoginSession.CommandLineArgumentLaunchAppIdStorePage = argValue;
                    return 2;

                case "-environment":
                    s_Logger.LogVerbose($"Commandline attribute - Environment: value '{argValue}'");
                    if (!hasArgument)
                    {
                        break;
                    }

                    LoginSession.CommandLineArgumentEnvironmentName = argValue;
                    return 2;

                case "-campaigntoken":
                    s_Logger.LogVerbose($"Commandline attribute - Campaign Token: value '{argValue}'");
                    if (!hasArgument)
                    {
                        break;
                    }

                    // Unlike the cases above, this one breaks and returns 1, so its value token is
                    // visited on the next loop step as well.
                    LoginSession.CommandLineArgumentCampaignToken = argValue;
                    break;

                case "-urlparams":
                    s_Logger.LogVerbose($"Commandline attribute - Url Params: value '{argValue}'");
                    if (!hasArgument)
                    {
                        break;
                    }

                    LoginSession.CommandLineArgumentUrlParams = URLParams.GetParamsFromQueryString(argValue);
                    break;

                case "-appchannel":
                    s_Logger.LogVerbose($"Commandline attribute - App Channel: value '{argValue}'");
                    if (!hasArgument)
                    {
                        break;
                    }

                    LoginSession.CommandLineArgumentAppChannel = argValue;
                    break;

                case "-from-desktop":
                    // Creates the launch data without an app ID if needed, so the origin is kept
                    // even when no -launchapp token precedes it.
                    if (LoginSession.CommandLineArgumentLaunchAppData == null)
                    {
                        LoginSession.CommandLineArgumentLaunchAppData = new LoginSession.CMLaunchAppData();
                    }
                    LoginSession.CommandLineArgumentLaunchAppData.origin = "-from-desktop";
                    break;

                case "-from-startmenu":
                    if (LoginSession.CommandLineArgumentLaunchAppData == null)
                    {
                        LoginSession.CommandLineArgumentLaunchAppData = new LoginSession.CMLaunchAppData();
                    }
                    LoginSession.CommandLineArgumentLaunchAppData.origin = "-from-startmenu";
                    break;

                case "-launch-settings-post-update":
                    LoginSession.LaunchSettingsAppPostUpdate = true;
                    break;
            }

            // Every token that reaches this point, whether matched or not, advances the loop by
            // one.
            return 1;
        }

        /// <summary>
        /// Builds the install-completion callback for the web-store flow. On failure it does
        /// nothing; on success it auto-launches the extension with the InstallPackageData passed
        /// in.
        /// </summary>
        private static SuccessAndDataCallback HandleDownloadAndInstallCallback(string extensionId,
            InstallPackageData installData)
        {
            return ((success, data, errorCode) =>
            {
                if (!success)
                {
                    return;
                }

                ExtensionManager.GetExtension(extensionId);
                Odkv2ExtensionAutoLauncher.AutoLaunchInstalledApp(extensionId, installData);
            });
        }
        
    }
}
