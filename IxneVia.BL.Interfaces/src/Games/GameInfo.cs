/*
 * Holds one game's catalogue entry: identity and titles, the data used to recognise its process
 * (process and launcher names, command lines, registry keys, window text), supported renderers and
 * OS levels, and a long set of per-game hook, input and rendering switches. It is marked for
 * binary, XML and Json.NET serialization, while the XmlIgnore properties and NonSerialized fields
 * hold state gathered while the game runs. Several members are computed from others: class id,
 * label, overlay support, out-of-process mode and whether video capture is allowed.
 * ExecutedMoreThan is the only property that raises PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Newtonsoft.Json;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.CommonUtils;
using IxneVia.Kernel32;
using IxneVia.BL.Interfaces.CommnadLine;
using IxneVia.BL.Interfaces.Settings;

namespace IxneVia.BL.Interfaces.Games
{
	[Serializable]
	public class GameInfo : IUniqueObject, INotifyPropertyChanged
	{
		/// <summary>
		/// Excluded from binary serialization, so the execution flag starts false after such a
		/// round trip.
		/// </summary>
		[NonSerialized]
		private bool m_ExecutedMoreThanXSeconds;

		/// <summary>
		/// The key is the decimal text of ID, so instances with equal IDs yield equal keys.
		/// </summary>
		object IUniqueObject.Key => ID.ToString();

		public event PropertyChangedEventHandler PropertyChanged;

		private void invokePropertyChanged(string i_PropName)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(i_PropName));
		}

		/// <summary>
		/// XmlSerializer omits a value equal to its DefaultValue when writing, so the initializer
		/// is what a missing element reads back as; attribute and initializer must stay equal.
		/// </summary>
		[DefaultValue(true)]
		public bool UseD3D11On12 { get; set; } = true;

		/// <summary>
		/// True for every instance built through a constructor; binary deserialization runs no
		/// initializers and leaves it false. Nothing in this class sets it afterwards.
		/// </summary>
		[NonSerialized]
		private bool m_IsNew = true;

		/// <summary>
		/// Sets defaults for members without initializers, after the property initializers
		/// (UseD3D11On12, DIT, SkipGraphicsFunc) have run. FixHotkeyRI must stay true here to match
		/// its DefaultValue, for the reason given at UseD3D11On12.
		/// </summary>
		public GameInfo()
		{
			FixHotkeyRI = true;
			DisableSmartMixMode = false;
			DisableExclusiveModeUI = false;
			Type = eProcessType.Game;
			StableFPSThreshold = 10;
			FPSIndicationThreshold = 3;
			KeepInGameOnLostFocus = true;
		}

		public int ID { get; set; }

		/// <summary>
		/// Recomputed on each read from ID through GetGameClassId.
		/// </summary>
		public int NativeID => GetGameClassId();

		public eProcessType Type { get; set; }

		/// <summary>
		/// Kept out of XML, but having no JsonIgnore it is still written by Json.NET, like the
		/// other read-only computed properties.
		/// </summary>
		[XmlIgnore]
		public string TypeString => Type.ToString();

		public int LauncherGameClassId { get; set; }

		public int SteamId { get; set; }

		public string EpicId { get; set; }

		public string GameTitle { get; set; }

		public string ShortTitle { get; set; }

		public bool UseLauncherIcon { get; set; }

		public string DisplayName { get; set; }

		public string[] ProcessNames { get; set; }

		/// <summary>
		/// Json.NET reads and writes this under LauncherNames, while XmlSerializer uses the
		/// property name LuancherNames.
		/// </summary>
		[JsonProperty("LauncherNames")]
		public string[] LuancherNames { get; set; }

		public string CommandLine { get; set; }

		public string[] CommandLines { get; set; }

		public string ConditionalCommandLine { get; set; }

		public string ConditionalPath { get; set; }

		public string WindowText { get; set; }

		public eGameRenderer GameRenderers { get; set; }

		/// <summary>
		/// Filled at runtime and kept out of XML; IsGameAllowsVideoCapture checks it against
		/// DisableVideoCapture.
		/// </summary>
		[XmlIgnore]
		public eGameRenderer ActualDetectedRenderers { get; set; }

		[XmlIgnore]
		public double? FirstGameResolutionHeight { get; set; }

		[XmlIgnore]
		public double? FirstGameResolutionWidth { get; set; }

		public string GameGenres { get; set; }

		public eGamelistInjectionDecision InjectionDecision { get; set; }

		/// <summary>
		/// True only for the Supported decision; every other InjectionDecision value yields false.
		/// </summary>
		[XmlIgnore]
		public bool OverlaySupported => InjectionDecision == eGamelistInjectionDecision.Supported;

		public string SupportedScheme { get; set; }

		public string UnsupportedScheme { get; set; }

		public string LauncherDirectoryRegistryKey { get; set; }

		public string[] LauncherDirectoryRegistryKeys { get; set; }

		public string LaunchParams { get; set; }

		public bool RunElevated { get; set; }

		public bool GenericProcessName { get; set; }

		public bool Launchable { get; set; }

		public string IconFile { get; set; }

		public string GameLinkURL { get; set; }

		public bool FixCursorOffset { get; set; }

		public bool FixResolutionChange { get; set; }

		public bool FixDIBlock { get; set; }

		public bool FixDIFocus { get; set; }

		public bool FixSWL { get; set; }

		public bool UseSafeHook { get; set; }

		public bool UseAllSafeHook { get; set; }

		public bool UseLongHook { get; set; }

		public bool FixInputBlock { get; set; }

		public bool IgnoreRelease { get; set; }

		public bool ReleaseKBInOverlayFocus { get; set; }

		public bool SmartReleaseKBInOverlayFocus { get; set; }

		public bool UseTSHook { get; set; }

		public bool TerminateOnWindowClose { get; set; }

		public bool AllowCursorMix { get; set; }

		public bool FixMixModeCursor { get; set; }

		public bool SetDIInExclusive { get; set; }

		public bool FixMouseDIExclusive { get; set; }

		public bool DisableActionMixed { get; set; }

		public bool DisableResizeRelease { get; set; }

		public bool DisableEternalEnum { get; set; }

		public bool ForceCaptureChangeRehook { get; set; }

		public bool ForceControlRehook { get; set; }

		public bool FixActionFocus { get; set; }

		public bool RestoreRT { get; set; }

		public bool ForceGBB { get; set; }

		public bool EnableSmartFocus { get; set; }

		public bool EnableSmartDIFocus { get; set; }

		public bool DisableFeature_VideoCapture { get; set; }

		public bool DisableFeature_TS3 { get; set; }

		public bool FixSWLW { get; set; }

		public bool EnableFocusOnAnyClick { get; set; }

		public bool EnableMTCursor { get; set; }

		public eGameConfigurationsInput Input { get; set; }

		public eGameConfigurationsControlModes ControlModes { get; set; }

		public eGameConfigurations_CursorMode CursorMode { get; set; }

		public eGameConfigurations_OSSupport XPSupport { get; set; }

		public eGameConfigurations_OSSupport Win7Support { get; set; }

		public eGameConfigurations_OSSupport Win8Support { get; set; }

		public eGameConfigurations_OSSupport Win10Support { get; set; }

		public eGameRenderer DisableVideoCapture { get; set; }

		public string InstallHint { get; set; }

		public string DetectDirKey { get; set; }

		public string[] DetectDirKeys { get; set; }

		public VirtualKeyCode PressToClickThrough { get; set; }

		public int? StuckInTrans_MouseMoveGap { get; set; }

		public int StuckInTrans_Margin { get; set; }

		public string GroupTitle { get; set; }

		public string GameNotes { get; set; }

		public eClient_GameControlMode Client_GameControlMode { get; set; }

		public string SupportedVersion { get; set; }

		public bool DisableAeroOnDX11 { get; set; }

		public bool FixCC { get; set; }

		public bool EnableRawInput { get; set; }

		public bool IsConflictingWithControlHotkey { get; set; }

		public bool EnableClockGesture { get; set; }

		public bool DisableOWGestures { get; set; }

		public bool UpdateCursor { get; set; }

		public bool UpdateCursorMT { get; set; }

		public bool DisableDIAquire { get; set; }

		public bool EnableSmartDIFocus2 { get; set; }

		public bool ResizeNotifyResolution { get; set; }

		public bool DisableD3d9Ex { get; set; }

		public bool UseRI { get; set; }

		public bool UseRIB { get; set; }

		public bool UseRIKB { get; set; }

		public bool AllowRIMix { get; set; }

		public bool RestoreBB { get; set; }

		public bool RecreateSB { get; set; }

		public bool FixFSTB { get; set; }

		public bool FixCOEx { get; set; }

		public bool FixRCEx { get; set; }

		public bool DisableBlockChain { get; set; }

		public bool UseMH { get; set; }

		public string UseMHScheme { get; set; }

		public string UseMCH { get; set; }

		public string UseEH { get; set; }

		public bool AllowCCMix { get; set; }

		public bool UseMKLL { get; set; }

		public bool UseNewKLL { get; set; }

		public bool UseNewMLLForExclusive { get; set; }

		public bool UseMW { get; set; }

		public bool UsePR { get; set; }

		public bool WaitRestore { get; set; }

		public bool KeepInGameOnLostFocus { get; set; }

		public bool DisableRenderAI { get; set; }

		public bool DisableSmartMixMode { get; set; }

		public bool ImGuiRendering { get; set; }

		/// <summary>
		/// The value 4000 appears in both the initializer and the attribute, so an omitted XML
		/// element and a skipped default agree.
		/// </summary>
		[DefaultValue(4000)]
		public int DIT { get; set; } = 4000;

		public bool IgnoreMultipleDevices { get; set; }

		public eGameConfigurationsTCModes TCModes { get; set; }

		[DefaultValue(true)]
		public bool FixHotkeyRI { get; set; }

		public bool SendHotkeyRI { get; set; }

		public bool FixRestoreSWL { get; set; }

		public bool FIGVTH { get; set; }

		public bool UseHardwareDevice { get; set; }

		public bool FixCVCursor { get; set; }

		public bool EnableTXR { get; set; }

		/// <summary>
		/// DefaultValue 0 equals the int default, so no initializer is needed to keep that
		/// agreement.
		/// </summary>
		[DefaultValue(0)]
		public int PassThruBoundsOffsetPixel { get; set; }

		public bool FixModifierMixMode { get; set; }

		public bool DisableEXHandle { get; set; }

		public bool FixDXThreadSafe { get; set; }

		public bool FixInvisibleCursorCR { get; set; }

		public bool SkipGameProc { get; set; }

		/// <summary>
		/// DisplayName when it is neither null nor empty, otherwise GameTitle, which may itself be
		/// null.
		/// </summary>
		public string Label
		{
			get
			{
				if (string.IsNullOrEmpty(DisplayName))
				{
					return GameTitle;
				}
				return DisplayName;
			}
		}

		public bool DisableActivityInfo { get; set; }

		public eModifierStatus ModifierStatus { get; set; }

		public bool DisableExclusiveModeUI { get; set; }

		public string ProcessCommandLine { get; set; }

		public uint ProcessID { get; set; }

		public bool IsElevated { get; set; }

		public int StableFPSThreshold { get; set; }

		public int FPSIndicationThreshold { get; set; }

		public bool DisableMultipleInjections { get; set; }

		public bool DisableSafeHook { get; set; }

		public bool SuspendThreads { get; set; }

		public bool SuspendThreadsHook { get; set; }

		public bool OOPO { get; set; }

		/// <summary>
		/// Excluded from both JSON and XML, so it gets its value only from runtime assignment; it
		/// feeds RunAsOOPO.
		/// </summary>
		[JsonIgnore]
		[XmlIgnore]
		public bool RemoteOOPO { get; set; }

		[XmlIgnore]
		public bool RunAsOOPO
		{
			get
			{
				// OOPO or RemoteOOPO settles the result when either is true. Only when both are
				// false is the command-line feature kForceOOPO, converted to bool, consulted.
				// Example: OOPO false, RemoteOOPO false, feature set gives true.
				bool runAsOOPO = OOPO || RemoteOOPO;
				if (!runAsOOPO)
				{
					runAsOOPO = (bool)CommandLineFeatures.kForceOOPO;
				}
				return runAsOOPO;
			}
		}

		public bool OOPOExclusiveAsForeground { get; set; }

		public bool IgnoreCursorRefCount { get; set; }

		public bool OOPOElevated { get; set; }

		public bool FixAlphaBlending { get; set; }

		public bool OOPOUseDefaultAdpater { get; set; }

		public bool OOPODisableDynamicRendering { get; set; }

		public bool OOPODisableFullscreenRendering { get; set; }

		public bool OOPOEnableInputProxy { get; set; }

		public bool DisableHookFallback { get; set; }

		public bool AlternativeIPC { get; set; }

		public eTransformFlipTypes RecordingFlipType { get; set; }

		public bool EnableMCHHookRetries { get; set; }

		/// <summary>
		/// -1 is kept in both attribute and initializer for the same reason as DIT.
		/// </summary>
		[DefaultValue(-1)]
		public int SkipGraphicsFunc { get; set; } = -1;

		public bool UseForgroundWindowAsTargetWindow { get; set; }

		public bool UseSetCursorNH { get; set; }

		public bool FixHDRRendering { get; set; }

		public bool UseMINH { get; set; }

		public bool DisableMCHFollowJMP { get; set; }

		public bool DisableMCHMixture { get; set; }

		public bool DisableMCHSafeUnhook { get; set; }

		public int CoexistingHookType { get; set; }

		public bool EnableDx12Kiero { get; set; }

		[XmlIgnore]
		public bool IsNew => m_IsNew;

		[XmlIgnore]
		public bool ExecutedMoreThan
		{
			get
			{
				return m_ExecutedMoreThanXSeconds;
			}
			// Stores and raises PropertyChanged only on an actual change, so setting the same
			// value again stays silent.
			set
			{
				if (m_ExecutedMoreThanXSeconds != value)
				{
					m_ExecutedMoreThanXSeconds = value;
					invokePropertyChanged("ExecutedMoreThan");
				}
			}
		}

		[XmlIgnore]
		public string LastKnownExecutionPath { get; set; }

		[XmlIgnore]
		public eInjectionDecision LastInjectionDecision { get; set; }

		[XmlIgnore]
		public bool IsSteamGame { get; set; }

		[XmlIgnore]
		public bool isFullScreenOptimizationDisabled { get; set; }

		[XmlIgnore]
		public IntPtr WindowHandle { get; set; }

		[XmlIgnore]
		public bool OverlayRemotelyDisabled { get; set; }

		[XmlIgnore]
		public string MinIxneviaVersion { get; set; }

		/// <summary>
		/// Integer division by ten, truncating toward zero: ID 54621 gives 5462, ID 9 gives 0, ID
		/// -15 gives -1.
		/// </summary>
		public int GetGameClassId()
		{
			return ID / 10;
		}

		/// <summary>
		/// Returns GameTitle, not Label, so DisplayName never affects this text.
		/// </summary>
		public override string ToString()
		{
			return GameTitle;
		}

		public bool IsGameAllowsVideoCapture()
		{
			// The out-of-process check returns true before any other test, so in that mode the
			// disable flag and the renderer checks are skipped.
			if (RunAsOOPO)
			{
				return true;
			}
			// A D3D8 bit among the declared renderers rules capture out, as does
			// DisableFeature_VideoCapture.
			bool usesD3D8 = (GameRenderers & eGameRenderer.D3D8) != 0;
			bool allowsCapture = !DisableFeature_VideoCapture && usesD3D8 == false;
			// A renderer that was actually detected and is also listed in DisableVideoCapture
			// blocks capture, overriding allowsCapture. Example: detected D3D8 with D3D8 in
			// DisableVideoCapture gives false. While nothing has been detected (0), this test
			// cannot block.
			if ((ActualDetectedRenderers & DisableVideoCapture) != 0)
			{
				return false;
			}
			return allowsCapture;
		}
	}
}
