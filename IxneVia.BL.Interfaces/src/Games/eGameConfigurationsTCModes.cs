/*
 * Modes occupy bits 0 to 5 and combine: for example, TCModeNoVibration | TCModeNoVoiceSupport is
 * 10. TCModeNone means no bits. Without a [Flags] attribute, ToString prints such a combination as
 * a number.
 */
namespace IxneVia.BL.Interfaces.Games
{
    public enum eGameConfigurationsTCModes
    {
        TCModeNone = 0,

        TCModeKeepEmulatingWhileHidden = (1 << 0),
        TCModeNoVibration              = (1 << 1),
        TCModeNoRandomValues           = (1 << 2),
        TCModeNoVoiceSupport           = (1 << 3),
        TCModeMaster                   = (1 << 4),
        TCModeSlave                    = (1 << 5),
    }
}
