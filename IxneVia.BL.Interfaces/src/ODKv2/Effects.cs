using System.Linq;

namespace IxneVia.BL.Interfaces.ODKv2
{
    /// <summary>
    /// The enum member order sets the underlying values, so inserting a member shifts every later
    /// value.
    /// </summary>
    [InjectedName("VideoColorSpec")]
    public enum eVideoColorSpec
    {
        Rec709,
        RecsRGB,
        Rec601,
        Rec2100PQ,
        Rec2100HLG,
    }

    [InjectedName("VideoColorFormat")]
    public enum eVideoColorFormat
    {
        NV12,
        I420,
        I444,
        P010,
        I010,
        P216,
        P416,
        BGRA
    }

    /// <summary>
    /// The Profile of the stream
    /// </summary>
    [InjectedName("StreamEncoderProfile")]
    public enum eStreamEncoderProfile
    {
        DEFAULT,
        BASELINE,
        MAIN,
        HIGH,
        Auto = DEFAULT,
        Baseline = BASELINE,
        Main = MAIN,
        High = HIGH
    }

    [InjectedName("StreamEncoderRateControl_Intel")]
    public enum eStreamEncoderRateControlIntel
    {
        RC_CBR,
        RC_CQP,
        RC_VBR,
        RC_VCM,
        AVBR,
        ICQ,
        LA_ICQ,
        LA_VBR,
        LA_CBR
    }

    [InjectedName("AudioSampleRate")]
    public enum eAudioSampleRate
    {
        /// <summary>
        /// The underlying values are the sample rates in hertz, so a cast to int gives 48000 or
        /// 44100 directly.
        /// </summary>
        kHz48 = 48000,
        kHz441 = 44100
    }

    [InjectValues]
    [InjectedName("AudioTracks")]
    public enum eAudioTracks
    {
        /// <summary>
        /// Each track is its own bit, so tracks can be combined with bitwise OR, for example tracks
        /// 1 and 3 give 5.
        /// </summary>
        AudioTrack1 = 1 << 0,
        AudioTrack2 = 1 << 1,
        AudioTrack3 = 1 << 2,
        AudioTrack4 = 1 << 3,
        AudioTrack5 = 1 << 4,
        AudioTrack6 = 1 << 5,

        /// <summary>
        /// Sets all eight low bits, which also covers two bits that no named track uses.
        /// </summary>
        AudioTrackAll = 0xFF
    }

    [InjectValues]
    [InjectedName("AudioDeviceType")]
    public enum eAudioDeviceType
    {
        Output,
        Input
    }

    [InjectjsonValues]
    [InjectedName("AudioDeviceFilterType")]
    public enum eAudioDeviceFilterType
    {
        /// <summary>
        /// The JSON names are the serialized form of these values, so renaming a member does not
        /// change its wire name but editing the string does.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("compressor_filter")]
        Compressor,

        [Newtonsoft.Json.JsonProperty("expander_filter")]
        Expander,

        [Newtonsoft.Json.JsonProperty("gain_filter")]
        Gain,

        [Newtonsoft.Json.JsonProperty("invert_polarity_filter")]
        InvertPolarity,

        [Newtonsoft.Json.JsonProperty("limiter_filter")]
        Limiter,

        [Newtonsoft.Json.JsonProperty("noise_gate_filter")]
        NoiseGate,

        [Newtonsoft.Json.JsonProperty("noise_suppress_filter_v2")]
        NoiseSuppression
    }

    /// <summary>
    /// When a streaming client starts streaming, it triggers the OS to display a notification.
    /// This notification is Optional and you can control which kind of notification should be shown before starting the streaming.
    /// OBSAwareness : will use OBS window position and its size to hide it from the image when it shows up.
    /// 
    /// OBSAwarenessHideFromDeskTop : this is more aggressive - it'll sort of erase the whole desktop and will blur the OBS location on screen.
    /// 
    /// OBSNoAwareness : on this case OBS won't make any adjustment - it'll allow you to have notifications all over the place but they will be shown on output
    /// </summary>
    [InjectedName("ObsStreamingMode")]
    public enum eObsStreamingMode
    {
        /// <summary>
        /// The first member has the value zero, so a default or unset value means no awareness.
        /// </summary>
        OBSNoAwareness,
        OBSAwareness,
        OBSAwarenessHideFromDeskTop
    }
}
