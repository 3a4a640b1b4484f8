/*
 * Declares a delegate that picks log attachment options for a type id from given defaults, plus
 * two enums.
 */
using log4net;
using log4net.Core;

namespace IxneVia.Client.CommonUtils.Logging
{
    public delegate eLogAttachmentOptions AttachmentsByTypeId(string i_TypeId, eLogAttachmentOptions i_Defaults);

    public enum eHandleKind
    {
        FirstTime,
        SecondAndAbove
    }

    public enum eLogSenderTarget
    {
        Support,
        AutoSupport
    }
}
