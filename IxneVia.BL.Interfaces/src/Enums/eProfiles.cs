/*
 * BASELINE, MAIN and HIGH carry lowercase EnumMember names, while FILL carries none.
 */
using System.Runtime.Serialization;

namespace IxneVia.BL.Interfaces.Enums
{
    public enum eProfiles
    {
        [EnumMember(Value = "baseline")]
        BASELINE,
        [EnumMember(Value = "main")]
        MAIN,
        [EnumMember(Value = "high")]
        HIGH,
        FILL
    }
}
