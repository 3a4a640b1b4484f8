// Stand-in for the CoreAudioApi wrapper of the Windows Core Audio API (MMDevice API and audio
// sessions). Plain stand-in: the default render device exists and lists no audio sessions, since
// no program plays sound here. No sound device is touched. Only the members the client calls are here.
using System;
using System.Collections.Generic;
using CoreAudioApi.Interfaces;

namespace CoreAudioApi.Interfaces
{
    public interface IAudioSessionEvents
    {
        int OnDisplayNameChanged(string NewDisplayName, Guid EventContext);
        int OnIconPathChanged(string NewIconPath, Guid EventContext);
        int OnSimpleVolumeChanged(float NewVolume, bool newMute, Guid EventContext);
        int OnChannelVolumeChanged(uint ChannelCount, IntPtr NewChannelVolumeArray, uint ChangedChannel, Guid EventContext);
        int OnGroupingParamChanged(Guid NewGroupingParam, Guid EventContext);
        int OnStateChanged(AudioSessionState NewState);
        int OnSessionDisconnected(AudioSessionDisconnectReason DisconnectReason);
    }
}

namespace CoreAudioApi
{
    public enum EDataFlow
    {
        eRender
    }

    public enum ERole
    {
        eMultimedia = 1
    }

    public enum AudioSessionState
    {
        AudioSessionStateActive = 1
    }

    public enum AudioSessionDisconnectReason
    {
    }

    public class MMDeviceEnumerator
    {
        private static readonly Dictionary<EDataFlow, MMDevice> s_Devices = new Dictionary<EDataFlow, MMDevice>();

        public MMDevice GetDefaultAudioEndpoint(EDataFlow dataFlow, ERole role)
        {
            lock (s_Devices)
            {
                if (!s_Devices.TryGetValue(dataFlow, out MMDevice device))
                {
                    device = new MMDevice();
                    s_Devices[dataFlow] = device;
                }
                return device;
            }
        }
    }

    public class MMDevice
    {
        internal MMDevice()
        {
            AudioSessionManager = new AudioSessionManager();
        }

        public AudioSessionManager AudioSessionManager { get; }
    }

    public class AudioSessionManager
    {
        public SessionCollection Sessions { get; } = new SessionCollection();
    }

    public class SessionCollection
    {
        private readonly List<AudioSessionControl> m_Sessions = new List<AudioSessionControl>();

        public int Count => m_Sessions.Count;

        public AudioSessionControl this[int index] => m_Sessions[index];
    }

    public class AudioSessionControl
    {
        private IAudioSessionEvents m_Listener;

        internal AudioSessionControl(uint processId, string displayName)
        {
            ProcessID = processId;
            DisplayName = displayName;
            State = AudioSessionState.AudioSessionStateActive;
            SimpleAudioVolume = new SimpleAudioVolume(this);
        }

        public uint ProcessID { get; }

        public string DisplayName { get; }

        public AudioSessionState State { get; set; }

        public SimpleAudioVolume SimpleAudioVolume { get; }

        public void RegisterAudioSessionNotification(IAudioSessionEvents eventConsumer)
        {
            m_Listener = eventConsumer;
        }

        internal void OnVolumeChanged()
        {
            m_Listener?.OnSimpleVolumeChanged(SimpleAudioVolume.MasterVolume, SimpleAudioVolume.Mute, Guid.Empty);
        }
    }

    public class SimpleAudioVolume
    {
        private readonly AudioSessionControl m_Session;
        private float m_MasterVolume = 1f;
        private bool m_Mute;

        internal SimpleAudioVolume(AudioSessionControl session)
        {
            m_Session = session;
        }

        public float MasterVolume
        {
            get { return m_MasterVolume; }
            set
            {
                m_MasterVolume = value;
                m_Session.OnVolumeChanged();
            }
        }

        public bool Mute
        {
            get { return m_Mute; }
            set
            {
                m_Mute = value;
                m_Session.OnVolumeChanged();
            }
        }
    }
}
