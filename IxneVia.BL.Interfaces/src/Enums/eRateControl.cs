/*
 * Sixteen modes numbered 0 to 15 in declaration order, so inserting a member shifts every later
 * value. For each RC_ member, the EnumMember text is the name without that prefix; for example,
 * RC_VBR_LAT gives VBR_LAT.
 */
using System.Runtime.Serialization;

namespace IxneVia.BL.Interfaces.Enums
{
    public enum eRateControl
    {
        [EnumMember(Value = "CBR")]     RC_CBR,
        [EnumMember(Value = "CQP")]     RC_CQP,
        [EnumMember(Value = "VBR")]     RC_VBR,
        [EnumMember(Value = "LOSSLESS")]RC_LOSSLESS,
        [EnumMember(Value = "VBR_LAT")] RC_VBR_LAT,
        [EnumMember(Value = "QVBR")]    RC_QVBR,
        [EnumMember(Value = "HQVBR")]   RC_HQVBR,
        [EnumMember(Value = "HQCBR")]   RC_HQCBR,
        [EnumMember(Value = "VCM")]     RC_VCM,
        /// <summary>
        /// From AVBR on, the EnumMember text equals the member name.
        /// </summary>
        [EnumMember(Value = "AVBR")]    AVBR,
        [EnumMember(Value = "ICQ")]     ICQ,
        [EnumMember(Value = "LA_ICQ")]  LA_ICQ,
        [EnumMember(Value = "LA_VBR")]  LA_VBR,
        [EnumMember(Value = "LA_CBR")]  LA_CBR,
        [EnumMember(Value = "ABR")]     ABR,
        [EnumMember(Value = "CRF")]     CRF
    }
}
