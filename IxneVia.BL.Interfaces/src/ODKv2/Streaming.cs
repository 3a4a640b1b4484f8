using System.ComponentModel;

namespace IxneVia.BL.Interfaces.ODKv2
{
    /// <summary>
    /// InjectedName gives the name this enum is exposed under, so renaming the C# type leaves that
    /// name unchanged.
    /// </summary>
    [InjectedName("StreamEncoder")]
    public enum eStreamEncoder
    {
        /// <summary>
        /// The order of members sets their numbers, so INTEL is 0 and X264 is 1.
        /// </summary>
        INTEL, // Get it from OSR session property "SUPPORTED_ENCODERS"
        X264,
        NVIDIA_NVENC,
        AMD_AMF,
        AUTO = 4
    }

    /// <summary>
    /// This combined list is hidden from property grids, and RelatedType ties it to the per-encoder
    /// lists that hold the values in use.
    /// </summary>
    [Browsable(false)]
    [RelatedType(typeof(eStreamEncoderPreset_Intel))]
    [RelatedType(typeof(eStreamEncoderPreset_x264))]
    public enum eStreamEncoderPreset
    {
        /// <summary>
        /// Members are not in the same order as the per-encoder enums, so the same name has a
        /// different number here; MEDIUM is 2 here but 1 in the Intel list and 5 in the x264 list.
        /// </summary>
        LOW,
        ULTRAFAST,
        MEDIUM,
        HIGH,
        SUPERFAST,
        VERYFAST,
        FASTER,
        FAST,
        SLOW,
        SLOWER,
        VERYSLOW,
        /// <summary>
        /// This spelling differs from PLACEBO in the x264 list, so converting by name between the
        /// two will not match.
        /// </summary>
        PLACEBOW
    }

    [InjectedName("StreamEncoderPreset_Intel")]
    public enum eStreamEncoderPreset_Intel
    {
        LOW,
        MEDIUM,
        HIGH
    }

    [InjectedName("StreamEncoderPreset_x264")]
    public enum eStreamEncoderPreset_x264
    {
        /// <summary>
        /// These run fastest to slowest, from 0 to 9.
        /// </summary>
        ULTRAFAST,
        SUPERFAST,
        VERYFAST,
        FASTER,
        FAST,
        MEDIUM,
        SLOW,
        SLOWER,
        VERYSLOW,
        PLACEBO
    }

    [InjectedName("StreamEncoderPreset_NVIDIA")]
    public enum eStreamEncoderPreset_NVIDIA
    {
        /// <summary>
        /// Each comment gives the encoder preset string; AUTOMATIC passes no preset at all.
        /// </summary>
        AUTOMATIC, // Preset = <NULL>
        DEFAULT, // Availibility = each, Preset = default
        HIGH_QUALITY, // Availibility = each, Preset = hq
        HIGH_PERFORMANCE, // Availibility = each, Preset = hp
        BLURAY_DISK, //  Availibility = nvenc, Preset = bd
        LOW_LATENCY, // Availibility = all, Preset = ll
        HIGH_PERFORMANCE_LOW_LATENCY, // Availibility = nvenc, Preset = llhp
        HIGH_QUALITY_LOW_LATENCY, // Availibility = nvenc, Preset = llhq
        LOSSLESS, // Availibility = all, Preset = lossless
        HIGH_PERFORMANCE_LOSSLESS // Availibility = nvenc, Preset = losslesshp
    }

    [InjectedName("StreamEncoderPreset_AMD_AMF")]
    public enum eStreamEncoderPreset_AMD_AMF
    {
        AUTOMATIC, // The encoder selects a Preset.
        BALANCED, // This Preset emphasizes output quality over speed. It utilizes all encoding features available.
        SPEED, // This Preset emphasizes speed over quality. It utilizes a limited number of encoding features.
        QUALITY, // Reserved Do not use. This enum value is reserved.
        ULTRA_LOW_LATENCY, // This Preset provides for extremely low latency, but at the expense of image quality. Bitrate is also higher.
        LOW_LATENCY // This Preset achieves a balance between latency and image quality. It provides for the lowest possible latency at higher bitrates.
    }

    /// <summary>
    /// Each encoder has its own rate control list; the names line up, but AMD_AMF has no
    /// RC_2_PASS_QUALITY member.
    /// </summary>
    [InjectedName("StreamEncoderRateControl_NVIDIA")]
    public enum eStreamEncoderRateControl_NVIDIA
    {
        RC_CBR, // Constant BitRate mode.
        RC_CQP, // Constant QP mode. (NOTE: For H.264, QP corresponds to the fixed QP, while for HEVC, QP corresponds to “QP for I-frames” and “QPx offset for P and B frames", where x stands for 1-4).
        RC_VBR, // Variable BitRate mode (average bitrate, limited to the maximum-bitrate).
        RC_VBR_MINQP, // Variable BitRate mode (average bitrate, limited to the maximum-bitrate)
        RC_2_PASS_QUALITY,
    }

    [InjectedName("StreamEncoderRateControl_x264")]
    public enum eStreamEncoderRateControl_x264
    {
        RC_CBR, // Constant BitRate mode.
        RC_CQP, // Constant QP mode.
        RC_VBR, // Variable BitRate mode (average bitrate, limited to the maximum-bitrate).
        RC_VBR_MINQP, // Constant QP mode + limit maximum and minimum bitrate.
        RC_2_PASS_QUALITY,
    }

    [InjectedName("StreamEncoderRateControl_AMD_AMF")]
    public enum eStreamEncoderRateControl_AMD_AMF
    {
        /// <summary>
        /// The AMD list stops at RC_VBR_MINQP, so index 4 is not valid for this encoder.
        /// </summary>
        RC_CBR, // Constant BitRate mode.
        RC_CQP, // Constant QP mode.
        RC_VBR, // Variable BitRate mode (average bitrate, limited to the maximum-bitrate).
        RC_VBR_MINQP, // Variable BitRate mode (average bitrate, limited to the maximum-bitrate).
    }

    
    /// <summary>
    /// WhenVisible is 0 and is the default.
    /// </summary>
    [InjectedName("StreamingMode")]
    public enum eStreamingMode
    {
        WhenVisible,
        Always,
        Never,
        // The names the window managers use for the same modes.
        eSM_Visible = Always,
        AlwaysStream = Always,
        eSM_Exclude = Never,
        NeverStream = Never,
    }
    /// <summary>
    /// Twitch is the only provider, so it is also the default value 0.
    /// </summary>
    [InjectedName("StreamingProvider")]
    public enum eStreamingProvider
    {
        Twitch,
    }

}
