using System;

namespace IxneVia.Client.CommonUtils.IxneviaAPI.Privacy
{
    /// <summary>
    /// The kinds of data the user agrees to share. The first five are the user's own choices;
    /// the others name what a feature sends and stand for the choice that covers it.
    /// </summary>
    [Flags]
    public enum PrivacyMode
    {
        None = 0,
        Essential = 1,
        Usage = 2,
        Performance = 4,
        AmazonPublisher = 8,
        USPV1 = 16,

        CountersPrivacy = Usage,
        PrivacyModeConfigurationPrivacy = Performance,
        AutoCrashDataSharing = Performance,
        extension_crash = Performance
    }

    /// <summary>
    /// The privacy choice an analytics event needs before it is sent.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class RequiredPrivacyAttribute : Attribute
    {
        public RequiredPrivacyAttribute(PrivacyMode i_Mode)
        {
            Mode = i_Mode;
        }

        public PrivacyMode Mode { get; }
    }
}
