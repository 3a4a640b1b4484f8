/*
 * Hosts the game events provider as a hidden background web app. It can start once after startup,
 * or when a supported game is launched or executed, and it closes again some minutes after the
 * last supported game ends. The constructor reads GameEventsProviderSettings, schedules or defers
 * the first launch, builds game-launch events from the supported games and subscribes to game
 * start and termination. A one-shot termination timer plus a 15-second recheck on the thread pool
 * drives the automatic close, and a launch cancels the pending startup timer and the countdown.
 * The public query methods reach the provider's browser API through the main window or the window
 * host, and crash hooks inform consuming apps and add dump files to crash logs.
 */
using eLaunchEventType = IxneVia.BL.Interfaces.ODKv2.AppSettings.eLaunchEventType;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using Newtonsoft.Json.Linq;
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.BL.Interfaces.ODKv2.AppSettings;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.BL.Skins.Framework;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.Core.ODKv2.Games;
using IxneVia.Client.Core.ODKv2.Games.Launchers;
using IxneVia.Client.Core.Windows;
using IxneVia.Client.Core.Managers;
using Ixnevia.Cef;
using Ixnevia.Cef.Browser;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Extensions;
using Ixnevia.Extensions.Validation;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.Core.Utils;
using IxneVia.Kernel32;
using IxneVia.Client.Core.ODKv2.Crash;

namespace IxneVia.Client.Core.ODKv2
{
	/// <summary>
	/// Represents ODK game events provider extension.
	/// </summary>
	public class ExtensionGameEventsProvider : ExtensionWebApp
	{
		// When set to true it means that the extension is updated and is running without full api implementation.
		// To go aroung this we will re-initialize the extnsion, when it becomes the new active version.
		private bool m_HasToInitialize;

		/// <summary>
		/// One-shot timer for the delayed first launch, created in InitializeGameEventsProvider and
		/// disposed by DisposeLaunhcerTimer under a lock on this instance.
		/// </summary>
		private System.Threading.Timer _InitilizeGEPLauncherTimer;

		/// <summary>
		/// Counts down after a supported game terminates; a launch stops it.
		/// </summary>
		private readonly System.Timers.Timer m_TerminationTimer = new System.Timers.Timer();

		/// <summary>
		/// GEP settings.
		/// </summary>
		private readonly GameEventsProviderSettings m_Settings;

		/// <summary>
		/// Parameters of the last launch made through DoLaunchSafe; Close clears them.
		/// </summary>
		private Ixnevia.Extensions.LaunchAppParameters _LastRunPrameters;

		/// <summary>
		/// C'tor.
		/// </summary>
		public ExtensionGameEventsProvider(IExtensionsService service, ExtensionData i_ExtensionData, bool i_DontRunInitializationCode) : base(service, null, i_ExtensionData, true)
		{
			m_Settings = i_ExtensionData.Data as GameEventsProviderSettings;

			// Without settings of this type the constructor stops here, so no launch events, game
			// subscriptions or timer handler are set up; Dispose still detaches them, which does
			// nothing for handlers never attached.
			if (m_Settings == null)
			{
				s_Logger.LogError("Invalid settings for game events provider.");
				return;
			}

			// Relaunch on crash is forced on, whatever the stored settings say.
			m_Settings.AutoRelaunchOnCrash = true;

			// Either the launch is scheduled now with the 10-second delay, or the flag makes
			// OnUpdatedExtensionReplacedRunningOldOne schedule it later with the 3-second delay.
			if (!i_DontRunInitializationCode)
			{
				InitializeGameEventsProvider(true);
			}
			else
			{
				m_HasToInitialize = true;
			}

			RegisterLaunchEvents();

			LoginSession.Instance.GamesManager.GameTerminated += GamesManagerOnGameTerminated;

			// With AutoLaunch the generated launch events start the provider; without it, the
			// executed-game handler decides whether any consumer needs it.
			if (!m_Settings.AutoLaunch)
			{
				LoginSession.Instance.GamesManager.GameExecuted += GamesManagerOnGameExecuted;
			}

			m_TerminationTimer.Interval = 180000; // 3 minutes after termination close the gep.
			// AutoReset false makes the timer fire once per Start instead of every 3 minutes.
			m_TerminationTimer.AutoReset = false;
			m_TerminationTimer.Elapsed += m_TerminationTimer_Elapsed;

			// Only the extension with this exact UID listens for out-of-process crash events,
			// while Dispose detaches the handler for every instance.
			if (UID == "ggfmakpbllghoepnmfelddbminamnbmfelbahfdp")
			{
				OOPOverlayTrackingHelper.OOPCrashEvent += OnOOPCrashEvent;
			}
		}

		public override bool IsContentValidationEnabled()
		{
			// Validation runs if either the feature flag or the base class enables it.
			return Features.kGepExtensionValidation || base.IsContentValidationEnabled();
		}

		/// <summary>
		/// Records the parameters and launches, logging any exception instead of passing it on so
		/// timer and event callbacks cannot fail on it; the origin, or an empty string, tags the
		/// log entry.
		/// </summary>
		private void DoLaunchSafe(Ixnevia.Extensions.LaunchAppParameters i_Parameter)
		{
			try
			{
				_LastRunPrameters = i_Parameter;
				DoLaunch(i_Parameter);
			}
			catch (Exception e)
			{
				s_Logger.LogErrorEx("DoLaunchSafe GEP  error caller [" + (i_Parameter?.Origin ?? "") + "]", e);
			}
		}

		/// <summary>
		/// Launches the GEP app, needed for initilazing it and replace it.
		/// </summary>
		private void InitializeGameEventsProvider(bool i_UseDelay)
		{
			// When this setting is off there is no startup launch, and the provider starts only
			// from launch events or game execution.
			if (!m_Settings.EnableProviderAppInit)
			{
				s_Logger.LogInfo(ExtensionData.UID + " is set not to init on startup");
				return;
			}

			Ixnevia.Extensions.LaunchAppParameters.OriginCaller origin = Ixnevia.Extensions.LaunchAppParameters.OriginCaller.GEP.GameEventsProviderInitialization;
			try
			{
				// Without a WPF application or dispatcher the launch runs at once and
				// synchronously, and its exceptions reach the catch below.
				if (Application.Current?.Dispatcher == null)
				{
					// in tests there is no issue with the first launch
					DoLaunch(new Ixnevia.Extensions.LaunchAppParameters() { Origin = origin });
					return;
				}

				_InitilizeGEPLauncherTimer = new System.Threading.Timer(TimerCallback);

				// A zero period makes the timer fire once: after 10000 ms from the constructor
				// path, or after 3000 ms when an update replaced a running version.
				_InitilizeGEPLauncherTimer?.Change(TimeSpan.FromMilliseconds(i_UseDelay ? 10000 : 3000), TimeSpan.Zero);
			}
			catch (Exception e)
			{
				s_Logger.LogErrorEx("Failed to initialize game events provider.", e);
			}

			/// <summary>
			/// Timer callback method.
			/// </summary>
			void TimerCallback(object state)
			{
				// Runs on a thread-pool thread; the launch is posted to the GUI thread at
				// Background priority, and finally disposes the timer whether or not posting
				// succeeded.
				try
				{
					// Dispactching because the timer thread executes with a different synchronization context.
					RunOnGUI.RunGUIAsyncWithError(() =>
					{
						if (_disposed)
						{
							// WHY: May get disposed before scheduled to run.
							return;
						}

						DoLaunchSafe(new Ixnevia.Extensions.LaunchAppParameters() { Origin = origin });
					}, System.Windows.Threading.DispatcherPriority.Background, false);
				}
				catch (Exception e)
				{
					s_Logger.LogErrorEx("Failed to initialize game events provider (2)", e);
				}
				finally
				{
					DisposeLaunhcerTimer();
				}
			}
		}


		/// <summary>
		/// Called when a game is executed in the system.
		/// </summary>
		private void GamesManagerOnGameExecuted(GameInfo i_GameInfo)
		{
			// A null SupportedGames list makes this handler do nothing.
			if (m_Settings.SupportedGames == null || !m_Settings.SupportedGames.Contains(i_GameInfo.GetGameClassId()))
			{
				return;
			}

			// Check for any extension who has a launch event for this game.
			ExtensionData[] extensions = LoginSession.Instance.ExtensionDataManager.GetExtensions();
			bool wasLaunched = false;
			// A web app counts only if it has a game-launch event listing this game's class id and
			// also lists that id in its GameEvents; the first match ends the search.
			foreach (ExtensionData extensionData in extensions.Where(x => x.Type == ExtensionType.WEB_APP))
			{
				WebAppSettings extensionSettings = extensionData.Data as WebAppSettings;

				bool hasLaunchEvent = extensionSettings.LaunchEvents?.Any(x => x.EventData is LaunchGameEventSettings gameEventData && gameEventData.GameIDs != null && gameEventData.GameIDs.Contains(i_GameInfo.GetGameClassId())) ?? false;
				bool hasGameEvents = extensionSettings.GameEvents != null && extensionSettings.GameEvents.Contains(i_GameInfo.GetGameClassId());
				if (hasLaunchEvent && hasGameEvents)
				{
					wasLaunched = true;
					break;
				}
			}

			// no extension to launch, continue.
			if (!wasLaunched)
			{
				return;
			}

			// Cancels a close countdown started by an earlier game termination.
			m_TerminationTimer.Stop();
			DoLaunchSafe(new Ixnevia.Extensions.LaunchAppParameters() { Origin = Ixnevia.Extensions.LaunchAppParameters.OriginCaller.GEP.GameEvents });
		}

		/// <summary>
		/// Called when a game is terminated.
		/// </summary>
		private void GamesManagerOnGameTerminated(GameInfo i_GameInfo)
		{
			if (i_GameInfo == null || m_Settings == null)
			{
				return;
			}

			int classId = i_GameInfo.GetGameClassId();
			// The != true test treats a null SupportedGames like an unsupported game.
			if (m_Settings?.SupportedGames?.Contains(classId) != true)
			{
				return;
			}

			// Stop then Start resets the countdown, so the 3 minutes run from the latest
			// supported-game termination; games ending at 0:00 and 2:00 schedule the check for
			// 5:00.
			m_TerminationTimer.Stop();
			m_TerminationTimer.Start();

			// Provider event info is cleared right away, without waiting for the close.
			RemoveEventsInfo();
		}

		/// <summary>
		/// Close the game events provider.
		/// </summary>
		private void m_TerminationTimer_Elapsed(object i_Sender, ElapsedEventArgs i_E)
		{
			m_TerminationTimer.Stop();
			
			// Validate that there isn't any running game.
			if (LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame() != null)
			{
				return;
			}

			s_Logger.LogInfo("Notify consumers and closing GEP in 15 seconds.");

			// The wait runs on the thread pool and the game check is repeated after it, because a
			// game may start meanwhile. A close therefore comes at least 3 minutes 15 seconds
			// after the last supported game ended, and Close is posted to the WPF dispatcher.
			ThreadPool.QueueUserWorkItem(a =>
			{
				try
				{
					Thread.Sleep(15 * 1000);

					if (LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame() != null)
					{
						s_Logger.LogInfo("Disable closing Closing GEP due to running game.");
						return;
					}

					s_Logger.LogInfo("Closing GEP.");
					Application.Current.Dispatcher.BeginInvoke(new Action(Close));
				}
				catch (Exception e)
				{
					s_Logger.LogErrorEx("Closing GEP error", e);
				}
			});
		}

		/// <summary>
		/// Registers launch events based on the supported games.
		/// </summary>
		protected sealed override void RegisterLaunchEvents(bool isNewInstallation = false)
		{
			// Without AutoLaunch, or with a null or empty supported-games list, this returns
			// before unregistering, so existing launch events stay as they are.
			if (!m_Settings.AutoLaunch || m_Settings.SupportedGames == null || !m_Settings.SupportedGames.Any())
			{
				return;
			}

			// Create launch events for this extension, dynamically based on supported games.
			UnregisterLaunchEvents();

			// One minimized game-launch event covers all supported games and their launchers; a -1
			// entry, as in {7, -1}, sets ShouldLaunchForAllGames.
			LaunchEvents = new List<IxneVia.Client.Core.ODKv2.LaunchEvents.LaunchEventBase>();
			LaunchEvent evt = new LaunchEvent
			{
				Event = eLaunchEventType.GameLaunch,
				StartMinimized = true,
				EventData = new LaunchGameEventSettings()
				{
					GameIDs = m_Settings.SupportedGames.ToArray(),
					IncludeLaunchers = true,
					ShouldLaunchForAllGames = m_Settings.SupportedGames.Contains(-1)
				},
			};

			LaunchEvents.Add(new IxneVia.Client.Core.ODKv2.LaunchEvents.LaunchEventGameLaunched(evt, this).Init(false));
		}

		protected override void OnUpdatedExtensionReplacedRunningOldOne()
		{
			// Runs the deferred startup launch once, with the 3-second delay; instances that
			// scheduled it in the constructor do nothing here.
			if (!m_HasToInitialize)
			{
				return;
			}

			m_HasToInitialize = false;
			InitializeGameEventsProvider(false);
		}

		/// <summary>
		/// Called when a GEP crashes.
		/// </summary>
		protected override void OnAppCrashed(ProcessTerminationStatus? status)
		{
			// Consumers learn whether a relaunch will follow before the base crash handling runs.
			s_Logger.LogError("Game events provider has crashed - informing apps and relaunching.");

			// Inform consumers.
			InformConsumersOnCrash(WillRelaunchAfterCrash);
			base.OnAppCrashed(status);
		}

		/// <summary>
		/// Inform consumers of provider's re-launch.
		/// </summary>
		private void InformConsumersOnCrash(bool i_IsRelaunched)
		{
			try
			{
				var settings = ExtensionData.Data as GameEventsProviderSettings;
				if (settings == null || settings.SupportedGames == null || !settings.SupportedGames.Any())
				{
					return;
				}

				// Only running extensions whose GameEvents share a game id with this provider's
				// supported games are told, and any exception ends the loop silently.
				foreach (ExtensionWebApp app in AppCenter.Instance.ExtensionManager.GetRunningExtensions().Where(x => (x.ExtensionData.Data as WebAppSettings).GameEvents != null && (x.ExtensionData.Data as WebAppSettings).GameEvents.Intersect(settings.SupportedGames).Any()))
				{
					app.InformGameEventsConsumerOnProviderCrash(i_IsRelaunched);
				}
			}
			catch
			{}
		}

		/// <inheritdoc />
		public override void Close()
		{
			// Stops a pending automatic close, forgets the last launch parameters and clears event
			// info before the base close.
			m_TerminationTimer.Stop();
			_LastRunPrameters = null;
			RemoveEventsInfo();
			base.Close();
		}

		/// <inheritdoc />
		public override void Dispose()
		{
			// Close timer thread.
			DisposeLaunhcerTimer();

			// Every constructor subscription is removed here, even ones skipped because of the UID
			// check, the settings or AutoLaunch.
			OOPOverlayTrackingHelper.OOPCrashEvent -= OnOOPCrashEvent;

			m_TerminationTimer.Elapsed -= m_TerminationTimer_Elapsed;
			LoginSession.Instance.GamesManager.GameTerminated -= GamesManagerOnGameTerminated;
			LoginSession.Instance.GamesManager.GameExecuted -= GamesManagerOnGameExecuted;

			try
			{
				// Logging is wrapped so that a failure reading the version cannot stop base
				// disposal.
				s_Logger.LogInfo($"Disposing Game Events Provider: {ExtensionData.Version}");
			}
			catch
			{}
			
			base.Dispose();
		}

		public override void OnBeforeChildProcessLaunch(string url, Dictionary<string, string> commandLine)
		{
			base.OnBeforeChildProcessLaunch(url, commandLine);

			try
			{
				uint threadId = Kernel32Wrapper.GetCurrentThreadId();
				byte[] randomBytes = new byte[8];
				using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
				{
					rng.GetBytes(randomBytes);
				}
				// The random 64-bit value modulo 10^18, plus 10^18, gives a 19-digit number from
				// 10^18 to 2·10^18−1, well below the ulong maximum; thread 4120 and remainder 5
				// give "4120.1000000000000000005".
				ulong randomValue = 1000000000000000000UL + BitConverter.ToUInt64(randomBytes, 0) % 1000000000000000000UL;

				commandLine["owtk"] = $"{threadId}.{randomValue}";
			}
			catch (Exception e)
			{
				s_Logger.LogWarningEx("GEP commandline switch error", e);
				// On any failure a fixed value is written, so the switch is always present.
				commandLine["owtk"] = "1123498765000000000.45286";
			}
		}

		public override System.IO.Stream GetResource(string replativePath)
		{
			return base.GetResource(replativePath);
		}

		/// <summary>
		/// Resets the events info of the provider.
		/// </summary>
		private void RemoveEventsInfo()
		{
			// Posted to the GUI thread without waiting; a missing window, browser or API turns the
			// calls into no-ops.
			RunOnGUI.RunGUIAsync(() =>
			{
				try
				{
					s_Logger.LogInfo("Reset events infos");
					(MainWindow?.Browser as IIxneviaApiContainer)?.IxneviaApi?.GetApiImpl<IxneviaAPI>()?.IxneviaGameEventsProvider?.RemoveEventsInfo();
					((MainWindow?.Browser as IIxneviaApiContainer)?.IxneviaApi as IxneviaAPI)?.IxneviaGameEventsProvider?.resetSupportedFeatures();
				}
				catch (Exception e)
				{
					s_Logger.LogErrorEx("reset events info error", e);
				}
			});
		}

		/// <summary>
		/// Gets the supported features for the game.
		/// </summary>
		/// <returns></returns>
		public List<string> GetSupportedFeatures(int classId = -1, bool launcherEvents = false)
		{
			try
			{
				// A missing window, API container or API object returns null, as does any
				// exception.
				if (MainWindow == null)
				{
					return null;
				}

				IIxneviaApiContainer container = MainWindow.Browser as IIxneviaApiContainer;
				if (container == null)
				{
					return null;
				}

				var owAPI = container.IxneviaApi as IxneviaAPI;
				if (owAPI == null)
				{
					return null;
				}

				// classId is used only for launcher events.
				if (!launcherEvents)
				{
					return owAPI.IxneviaGameEventsProvider.GetSupportedFeatures();
				}
				return owAPI.IxneviaLauncherEventsProvider?.GetSupportedFeatures(classId) ?? null;
			}
			catch
			{}

			return null;
		}

		public string[] SetRequiredFeatures(string m_AppId, string[] i_Features)
		{
			try
			{
				if (WindowHost == null)
				{
					return null;
				}
				
				// Windows are scanned under the host's lock; the first whose provider has its
				// supported features set handles the call, and a window that throws is skipped.
				lock (WindowHost.Sync)
				{
					foreach (IODKWindow window in WindowHost.Windows)
					{
						try
						{
							IIxneviaApiContainer container = window.Browser as IIxneviaApiContainer;
							if (container == null)
							{
								continue;
							}

							if (container.IxneviaApi is IxneviaAPI owAPI)
							{
								IxneviaGameEventsProvider gep = owAPI.IxneviaGameEventsProvider;
								if (gep.SupportedFeaturesSet())
								{
									return gep.SetRequiredFeatures(m_AppId, i_Features);
								}
							}
						}
						catch
						{ }
					}
				}
			}
			catch
			{}

			return null;
		}

		/// <summary>
		/// Gets the games info.
		/// </summary>
		/// <returns></returns>
		public InfoMap GetInfo()
		{
			try
			{
				if (WindowHost == null)
				{
					return null;
				}
				lock (WindowHost.Sync)
				{
					foreach (IODKWindow window in WindowHost.Windows)
					{
						try
						{
							IIxneviaApiContainer container = window.Browser as IIxneviaApiContainer;
							if (container == null)
							{
								continue;
							}

							// Unlike SetRequiredFeatures, the first window with this API answers,
							// even if its info is null.
							if (container.IxneviaApi is IxneviaAPI owAPI)
							{
								return owAPI.IxneviaGameEventsProvider.GetInfo();
							}
						}
						catch
						{ }
					}
				}
			}
			catch
			{}
			return null;
		}

		/// <summary>
		/// Checks if the main window is the specific ODK.
		/// </summary>
		public bool IsMainWindowOdk(IxneviaGameEventsProvider i_IxneviaGameEventsProvider)
		{
			try
			{
				// VerifyAccess throws off the GUI thread, and the catch turns that into false.
				Application.Current.Dispatcher.VerifyAccess();

				IIxneviaApiContainer container = (MainWindow?.Browser as IIxneviaApiContainer);
				var owAPI = container?.IxneviaApi as IxneviaAPI;
				if (owAPI != null)
				{
					// Reference comparison: true only for the provider instance owned by the main
					// window.
					return owAPI.IxneviaGameEventsProvider == i_IxneviaGameEventsProvider;
				}
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Checks if the main window is the specific ODK.
		/// </summary>
		public bool IsMainWindowOdk(IxneviaLauncherEventsProvider launcherEventsProvider)
		{
			try
			{
				Application.Current.Dispatcher.VerifyAccess();

				IIxneviaApiContainer container = (MainWindow?.Browser as IIxneviaApiContainer);
				if (container == null)
				{
					return false;
				}

				var owAPI = container.IxneviaApi as IxneviaAPI;
				if (owAPI == null)
				{
					return false;
				}

				return owAPI.IxneviaLauncherEventsProvider == launcherEventsProvider;
			}
			catch
			{
			}
			return false;
		}

		protected override void CreateExtensionWindow(ExtensionWindowData windowData, string callerName, string windowId = null)
		{
			// The window is forced to be a desktop-only background page with background
			// optimization and GPU composition off, whatever the caller passed.
			windowData.BackgroundOptimization = false;
			windowData.DesktopOnly = true;
			windowData.IsBackgroundPage = true;
			windowData.DisableGPUComposition = true;

			base.CreateExtensionWindow(windowData, callerName, windowId);

			// The main window is then minimized and collapsed so that it stays out of view.
			if (MainWindow != null)
			{
				MainWindow.WindowState = WindowState.Minimized;
				MainWindow.CollapseWindow();
			}
		}

		/// <inheritdoc />
		protected internal override void DoLaunch(object i_Parameter, LaunchEvent i_LaunchEvent, bool silent = true)
		{
			// Any launch through this overload cancels the pending startup timer and the
			// termination countdown first.
			DisposeLaunhcerTimer();
			m_TerminationTimer?.Stop();
			base.DoLaunch(i_Parameter, i_LaunchEvent, silent);
		}

		/// <summary>
		/// We worry about the corrupted gep, we need to recover it.
		/// </summary>
		protected override void OnInvalidExtension(ContentVerifier.eFailureReason reason, bool silent = true)
		{
			// Silent is forced on whatever the caller passed, and recovery is started without
			// waiting for its result.
			silent = true;
			base.OnInvalidExtension(reason, silent);
			new ExtensionRecoveryUtility(ExtensionData, LoginSession.Instance.PackageUpdateDataManager).TryToRecoverAsync();
		}

		/// <summary>
		/// Disposes the launcher timer.
		/// </summary>
		private void DisposeLaunhcerTimer()
		{
			if (_InitilizeGEPLauncherTimer != null)
			{
				// Checked again inside the lock because the timer callback, a launch and Dispose
				// can all call this; only one of them disposes the timer.
				lock (this)
				{
					if (_InitilizeGEPLauncherTimer != null)
					{
						_InitilizeGEPLauncherTimer.Dispose();
						_InitilizeGEPLauncherTimer = null;
					}
				}
			}
		}

		public override void AddFilesToCrashLog(Ionic.Zip.ZipFile zip, int processId)
		{
			try
			{
				if (!System.IO.Directory.Exists(HelperCommonConfiguration.AppsWindowsCrashDumpFolder))
				{
					return;
				}

				// Process id 0 is skipped; otherwise the dump named after the process id is added
				// to the zip's crash folder, and only if it exists.
				if (processId == 0)
				{
					return;
				}

				string dmpFile = System.IO.Path.Combine(HelperCommonConfiguration.AppsWindowsCrashDumpFolder, $"ow-overlay.exe.{processId}.dmp");
				System.IO.FileInfo fi = new System.IO.FileInfo(dmpFile);
				if (!fi.Exists)
				{
					return;
				}

				zip.AddFile(dmpFile, "\\crash");
			}
			catch (Exception e)
			{
				s_Logger.LogWarningEx("add dmp file error: " + processId, e);
			}
		}

		private void OnOOPCrashEvent(object sender, IOOPCrashData info)
		{
			try
			{
				// Only crashes of the "oopg" type with a non-zero exit code are reported.
				if (info.ExitCode == 0 || info.OOPType != "oopg")
				{
					return;
				}

				// The name joins the type with the played game's class id, or 0 when no game is
				// played, as in "oopg-0".
				string name = $"{info.OOPType}-{LoginSession.Instance?.GamesManager?.GetCurrentlyPlayedGame()?.GetGameClassId() ?? 0}";

				ExtensionCrashHandler.Instance.OnExtensionCrash(this, ProcessTerminationStatus.ProcessCrashed, name, info.OOPPID);
			}
			catch (Exception e)
			{
				s_Logger.LogErrorEx($"report '{info.OOPType}' crash error ", e);
			}
		}
	}
}
