/*
 * Tracks volume and mute for two per-application Windows audio sessions, and lists recording
 * devices. One session belongs to the call application, found by process name. The other belongs
 * to the process the overlay service currently injects into. InitSystemAudioManager must run
 * first: it loads the default playback endpoint, fills InputAudioDevices and subscribes to
 * injected-process changes. Every volume or mute access goes through
 * verifyAudioSessionAvailability, which finds a missing or inactive session again by process name
 * and refreshes GameIcon. Volume changes reported by a session, and injected-process changes, are
 * passed on through VolumePropertiesChanged to the handler added by
 * RegisterToVolumePropertiesChangedEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Management;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.Client.CommonUtils.Logging;
using CoreAudioApi;
using CoreAudioApi.Interfaces;
using IxneVia.Client.CommonUtils;
using System.Diagnostics;
using System.Drawing;

namespace IxneVia.Client.BL.Managers
{
    public class SystemAudioManager
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        private const string k_AudioCaptureDevice_SpecificDeviceString = "SpecificDevice";

        /// <summary>
        /// Process name without extension that is matched against running processes to find the
        /// call session. verifyAudioSessionAvailability also compares lookups against it so that it
        /// skips the game icon refresh for the call application.
        /// </summary>
        private string m_CurrentCallServiceProcessName = "Skype";

        /// <summary>
        /// Default multimedia playback endpoint. It stays null unless InitSystemAudioManager ran on
        /// a system whose OS info string starts with "Windows 7", and while it is null no session
        /// can be found.
        /// </summary>
        private MMDevice m_DefaultAudioDevice;

        /// <summary>
        /// Cached call session, replaced by a fresh lookup whenever it is null or no longer active.
        /// </summary>
        private AudioSessionControl m_CurrentCallAudioSession;

        /// <summary>
        /// Raised when a tracked session's volume or mute changes or the injected process changes.
        /// Only RegisterToVolumePropertiesChangedEvent adds handlers, and it adds one only while
        /// none is registered.
        /// </summary>
        private event EventHandler VolumePropertiesChanged;
        public event EventHandler VolumeIconsChanged;

        private void onVolumeIconsChanged(EventArgs i_EventArgs)
        {
            if (VolumeIconsChanged != null)
            {
                VolumeIconsChanged(this, i_EventArgs);
            }
        }

        /// <summary>
        /// Recording devices keyed by ID, rebuilt in place by ClsRecDevices.
        /// </summary>
        public BOCDictionary<int, InputAudioDevice> InputAudioDevices
        {
            get { return m_InputAudioDevices; }
            set
            {
                if (m_InputAudioDevices != value)
                {
                    m_InputAudioDevices = value;
                }
            }
        }

        /// <summary>
        /// Cached session of the injected process. It is cleared when no process is injected, so
        /// GameSessionEnabled turns false until a later lookup succeeds.
        /// </summary>
        private AudioSessionControl m_CurrentGameAudioSession;

        private BOCDictionary<int, InputAudioDevice> m_InputAudioDevices = new BOCDictionary<int, InputAudioDevice>();

        /// <summary>
        /// Name GameIcon was last extracted for; while lookups keep using this same name,
        /// extraction is skipped.
        /// </summary>
        private string m_GameIconProcessName;
        private System.Windows.Media.ImageSource m_GameIcon;
        /// <summary>
        /// The setter raises VolumeIconsChanged only when a different reference is assigned, so
        /// reassigning the same image raises nothing.
        /// </summary>
        public System.Windows.Media.ImageSource GameIcon
        {
            get { return m_GameIcon; }
            set
            {
                if (m_GameIcon != value)
                {
                    m_GameIcon = value;
                    onVolumeIconsChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Layout filled by waveInGetDevCaps. Fields are in native order with 4-byte packing and
        /// the name is a fixed inline array of 32 elements, so Marshal.SizeOf gives the buffer size
        /// passed to that call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct WaveInCaps // the main device capabilities struct
        {
            public short wMid; // manufacturer ID
            public short wPid; // product ID
            public int vDriverVersion; // version of the driver

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public char[] szPname; // product name (NULL terminated string)
            public uint dwFormats; // formats supported
            public short wChannels; // number of sources supported
            public short wReserved1; // packing
        }

        /// <summary>
        /// Entry in InputAudioDevices. ID is the waveIn device index, or -1 for the default
        /// placeholder, and it also serves as the dictionary Key. ToString shows DeviceName, which
        /// the -1 placeholder leaves unset.
        /// </summary>
        public class InputAudioDevice : IUniqueObject
        {
            public bool Default { get; set; }
            public int ID { get; set; }
            public string DeviceName { get; set; }

            public override string ToString()
            {
                return DeviceName;
            }
            #region IUniqueObject Members

            public object Key
            {
                get { return ID; }
            }

            #endregion
        }

        /// <summary>
        /// Callback object registered on each session that fetchAudioSession finds. Only volume or
        /// mute changes are acted on, and every callback returns 0 so the audio system sees
        /// success.
        /// </summary>
        public class VolumeEventHandler : IAudioSessionEvents
        {
            private string m_SessionProcessName;
            public VolumeEventHandler(string i_SessionProcessName)
            {
                m_SessionProcessName = i_SessionProcessName;
            }

            public int OnChannelVolumeChanged(uint ChannelCount, IntPtr NewChannelVolumeArray, uint ChangedChannel, Guid EventContext)
            {
                return 0;
            }
            public int OnDisplayNameChanged(String NewDisplayName, Guid EventContext)
            {
                return 0;
            }
            public int OnGroupingParamChanged(Guid NewGroupingParam, Guid EventContext)
            {
                return 0;
            }
            public int OnIconPathChanged(String NewIconPath, Guid EventContext)
            {
                return 0;
            }
            public int OnSessionDisconnected(AudioSessionDisconnectReason DisconnectReason)
            {
                return 0;
            }
            public int OnSimpleVolumeChanged(float NewVolume, bool newMute, Guid EventContext)
            {
                // Reaches the manager through the login session singleton rather than a stored
                // reference, and raises VolumePropertiesChanged.
                LoginSession.Instance.SystemAudioManager.OnVolumePropertiesChanged();
                return 0;
            }

            public int OnStateChanged(AudioSessionState NewState)
            {
                return 0;
            }
        }

        /// <summary>
        /// Count of waveIn recording devices; valid device indices run from 0 to this count minus
        /// one.
        /// </summary>
        [DllImport("winmm.dll", EntryPoint = "waveInGetNumDevs")]
        public static extern int waveInGetNumDevs();

        /// <summary>
        /// Fills lpCaps for device index uDeviceID; uSize must be the marshalled size of
        /// WaveInCaps.
        /// </summary>
        [DllImport("winmm.dll", EntryPoint = "waveInGetDevCaps")]
        public static extern int waveInGetDevCapsA(int uDeviceID, ref WaveInCaps lpCaps, int uSize);

        public SystemAudioManager()
        {
            s_Logger.LogInfo("Initializing Audio Manager");
        }

        private void initDefaultAudioCaptureDevice()
        {
        }

        public void InitSystemAudioManager()
        {
            // On other systems m_DefaultAudioDevice stays null. fetchAudioSession then finds
            // nothing, so call and game volume read 0, mute reads false and the setters do
            // nothing.
            if(OSInfoHelper.GetOSInfo().StartsWith("Windows 7"))
            {
                fetchDefaultAudioDevice();
            }
            ClsRecDevices();
            initDefaultAudioCaptureDevice();
            // A subscription is added on every call, so calling this twice doubles the
            // notifications for each process change.
            LoginSession.Instance.OverlayService.Model.CurrentInjectedProcessChanged += new EventHandler(OverlayService_CurrentRunningProcessChanged);
        }

        /// <summary>
        /// Clearing the session when no process is injected makes GameSessionEnabled false.
        /// Listeners are notified on every change either way.
        /// </summary>
        void OverlayService_CurrentRunningProcessChanged(object sender, EventArgs e)
        {
            if (LoginSession.Instance.OverlayService.Model.CurrentInjectedProcess == null)
            {
                m_CurrentGameAudioSession = null;
            }
            OnVolumePropertiesChanged();
        }


        /// <summary>
        /// A failure is logged and leaves m_DefaultAudioDevice unchanged; if it was still null,
        /// every session lookup stays disabled.
        /// </summary>
        private void fetchDefaultAudioDevice()
        {
            try
            {
                MMDeviceEnumerator devEnum = new MMDeviceEnumerator();
                m_DefaultAudioDevice = devEnum.GetDefaultAudioEndpoint(EDataFlow.eRender, ERole.eMultimedia);
            }
            catch (Exception exc)
            {
                s_Logger.HandleCatch(exc, "Problem occured while trying to get default system audio device", false);
            }
        }

        /// <summary>
        /// Scans the default endpoint's sessions in order and returns the first active one whose
        /// owning process name equals i_ProcessName exactly. It registers a new VolumeEventHandler
        /// on that session at every successful lookup. It returns null for an empty name, a missing
        /// endpoint or no match.
        /// </summary>
        private AudioSessionControl fetchAudioSession(string i_ProcessName)
        {
            AudioSessionControl currSession = null;
            if (!string.IsNullOrEmpty(i_ProcessName) && m_DefaultAudioDevice != null)
            {
                for (int i = 0; i < m_DefaultAudioDevice.AudioSessionManager.Sessions.Count; ++i)
                {
                    AudioSessionControl session = m_DefaultAudioDevice.AudioSessionManager.Sessions[i];
                    s_Logger.LogVerbose("Session: " + session.DisplayName + " for process: " + i_ProcessName + " state: " + session.State);
                    if (session.State == AudioSessionState.AudioSessionStateActive)
                    {
                        // Process.ProcessName carries no file extension, which is why callers
                        // strip it before calling.
                        Process proc = Process.GetProcessById((int)session.ProcessID);
                        s_Logger.LogVerbose("process from system: " + proc.ProcessName + " == " + i_ProcessName);
                        if (proc.ProcessName.Equals(i_ProcessName))
                        {
                            s_Logger.LogVerbose("Audio lever registered for " + i_ProcessName);
                            session.RegisterAudioSessionNotification(new VolumeEventHandler(i_ProcessName));
                            currSession = session;
                            break;
                        }
                    }
                }
            }
            return currSession;
        }

        /// <summary>
        /// Takes the first running process with that name and extracts the icon associated with its
        /// first module's file. It returns null when no such process runs or extraction fails.
        /// "Access is denied" failures are logged as warnings; others go through HandleCatch.
        /// </summary>
        private static Icon extracIconByProcessName(string i_ProcessName)
        {
            Icon retVal = null;
            try
            {
                Process[] processes = Process.GetProcessesByName(i_ProcessName);
                if (processes.Count() > 0)
                {
                    string procPath = processes[0].Modules[0].FileName;
                    if (!string.IsNullOrEmpty(procPath))
                    {
                        retVal = Icon.ExtractAssociatedIcon(procPath);
                    }
                }
            }
            catch (Exception e)
            {
                if (e.Message.Contains("Access is denied"))
                {
                    s_Logger.LogWarning("Unable to extract process icon for: " + i_ProcessName + " - " + e.Message);
                }
                else
                {
                    s_Logger.HandleCatch(e, "", false);
                }
            }
            return retVal;
        }

        #region Volumes CallD

        /// <summary>
        /// Reads 0 when no call session is available, and the setter then does nothing. Otherwise
        /// the setter raises negative values to 0 and skips the write when the value is unchanged.
        /// </summary>
        public float CallVolume
        {
            get
            {
                float currVolume = 0f;
                bool sessionAvailable = verifyAudioSessionAvailability(ref m_CurrentCallAudioSession, m_CurrentCallServiceProcessName);
                if (sessionAvailable)
                {
                    currVolume = m_CurrentCallAudioSession.SimpleAudioVolume.MasterVolume;
                }
                return currVolume;
            }
            set
            {
                bool sessionAvailable = verifyAudioSessionAvailability(ref m_CurrentCallAudioSession, m_CurrentCallServiceProcessName);
                if (sessionAvailable)
                {
                    if (value < 0)
                    {
                        value = 0;
                    }
                    if (m_CurrentCallAudioSession.SimpleAudioVolume.MasterVolume != value)
                    {
                        m_CurrentCallAudioSession.SimpleAudioVolume.MasterVolume = value;
                    }
                }
            }
        }

        /// <summary>
        /// Same rules as CallVolume, but for the overlay's injected process, whose name may carry
        /// an extension that verifyAudioSessionAvailability strips.
        /// </summary>
        public float GameVolume
        {
            get
            {
                float currVolume = 0f;
                bool sessionAvailable = verifyAudioSessionAvailability(ref m_CurrentGameAudioSession, LoginSession.Instance.OverlayService.Model.CurrentInjectedProcess);
                if (sessionAvailable)
                {
                    currVolume = m_CurrentGameAudioSession.SimpleAudioVolume.MasterVolume;
                }
                return currVolume;
            }
            set
            {
                bool sessionAvailable = verifyAudioSessionAvailability(ref m_CurrentGameAudioSession, LoginSession.Instance.OverlayService.Model.CurrentInjectedProcess);
                if (sessionAvailable)
                {
                    if (value < 0)
                    {
                        value = 0;
                    }
                    if (m_CurrentGameAudioSession.SimpleAudioVolume.MasterVolume != value)
                    {
                        m_CurrentGameAudioSession.SimpleAudioVolume.MasterVolume = value;
                    }
                }
            }
        }

        /// <summary>
        /// Reads false when no call session exists; the setter writes only when the value differs.
        /// </summary>
        public bool CallMute
        {
            get
            {
                bool res = false;
                bool sessionAvailable = verifyAudioSessionAvailability(ref m_CurrentCallAudioSession, m_CurrentCallServiceProcessName);
                if (sessionAvailable)
                {
                    res = m_CurrentCallAudioSession.SimpleAudioVolume.Mute;
                }
                return res;
            }
            set
            {
                bool sessionAvailable = verifyAudioSessionAvailability(ref m_CurrentCallAudioSession, m_CurrentCallServiceProcessName);
                if (sessionAvailable)
                {
                    verifyAudioSessionAvailability(ref m_CurrentCallAudioSession, m_CurrentCallServiceProcessName);
                    if (m_CurrentCallAudioSession.SimpleAudioVolume.Mute != value)
                    {
                        m_CurrentCallAudioSession.SimpleAudioVolume.Mute = value;
                    }
                }
            }
        }

        /// <summary>
        /// Reuses the cached session while it is active. Otherwise it looks the session up again
        /// under the process name with everything from the first '.' on removed: "game.exe" becomes
        /// "game" and "my.game.exe" becomes "my". Returns whether a session is cached afterwards.
        /// </summary>
        private bool verifyAudioSessionAvailability(ref AudioSessionControl i_AudioSessionControl, string i_RelatedProcessName)
        {
            if (i_AudioSessionControl == null || i_AudioSessionControl.State != AudioSessionState.AudioSessionStateActive)
            {
                if (!string.IsNullOrEmpty(i_RelatedProcessName))
                {
                    if (i_RelatedProcessName.Contains('.'))
                    {
                        i_RelatedProcessName = i_RelatedProcessName.Split('.')[0];
                    }
                    // Assigning through the ref parameter updates the caller's cache field, such
                    // as m_CurrentCallAudioSession.
                    i_AudioSessionControl = fetchAudioSession(i_RelatedProcessName);
                }
            }

            if (i_RelatedProcessName != m_CurrentCallServiceProcessName)
            {
                // For any name other than the call service name, GameIcon is refreshed when it is
                // missing or belongs to another process name.
                if (GameIcon == null || 
                    m_GameIconProcessName != i_RelatedProcessName)
                {
                    Icon ico = extracIconByProcessName(i_RelatedProcessName);
                    // When extraction fails the name is not recorded, so the next access tries
                    // again.
                    if (ico != null)
                    {
                        GameIcon = Client.BL.Framework.ImageHelper.ConvertToImageSource(ico.ToBitmap());
                        s_Logger.LogVerbose("Fetching icon for: " + m_GameIconProcessName);
                        m_GameIconProcessName = i_RelatedProcessName;
                    }
                }
            }
            return i_AudioSessionControl != null;
        }

        /// <summary>
        /// True while a game session is cached. Reading it triggers no lookup, so it reflects the
        /// last GameVolume access or injected-process change.
        /// </summary>
        public bool GameSessionEnabled
        {
            get
            {
                return !(m_CurrentGameAudioSession == null);
            }
        }
        #endregion

        #region Volume Callbacks

        /// <summary>
        /// Called from VolumeEventHandler when a session's volume or mute changes, and from
        /// injected-process change notifications.
        /// </summary>
        private void OnVolumePropertiesChanged()
        {
            if (VolumePropertiesChanged != null)
            {
                VolumePropertiesChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Looks up the call session first, which also registers its volume notifications. Only the
        /// first callback is kept, and later ones are ignored while it stays subscribed.
        /// </summary>
        public void RegisterToVolumePropertiesChangedEvent(EventHandler i_Callback)
        {
            verifyAudioSessionAvailability(ref m_CurrentCallAudioSession, m_CurrentCallServiceProcessName);
            if (VolumePropertiesChanged == null)
            {
                VolumePropertiesChanged += i_Callback;
            }
        }

        /// <summary>
        /// Find out how many recording devices are installed
        /// </summary>
        public void ClsRecDevices()
        {
            // The list starts with a nameless placeholder of ID -1 flagged Default, followed by
            // one entry per waveIn index; for example, two devices give IDs -1, 0 and 1.
            InputAudioDevices.Clear();
            InputAudioDevices.Add(new InputAudioDevice() { ID = -1, Default = true });
            int iNumDevices = waveInGetNumDevs();
            if (iNumDevices > 0)
            {
                for (int i = 0; i < iNumDevices; i++)
                {
                    WaveInCaps caps = new WaveInCaps();
                    waveInGetDevCapsA(i, ref caps, Marshal.SizeOf(typeof(WaveInCaps)));
                    // The fixed name buffer is cut at its first null terminator, then trimmed of
                    // whitespace.
                    string deviceName = new string(caps.szPname).Remove(new string(caps.szPname).IndexOf('\0')).Trim();
                    InputAudioDevices.Add(new InputAudioDevice() { ID = i, DeviceName = deviceName });
                    s_Logger.LogInfo("new audio recording device found: " + deviceName + " ID: " + i);
                }
            }
        }

        public void SyncAudioDeviceAccordingToSettings()
        {
        }

        #endregion
    }
}
