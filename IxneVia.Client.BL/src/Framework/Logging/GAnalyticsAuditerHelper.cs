// Plain stand-in: the client audits events to Google Analytics, an outside analytics service that is
// not rebuilt here. The events are written to the log (verbose) instead of being sent.
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.Client.CommonUtils.GAuditing;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.BL.Framework.Logging
{
    /// <summary>
    /// Audits user actions as analytics events: an action, an optional label and value, and the
    /// category the event is filed under; media uploads and shares are audited per network.
    /// </summary>
    public static class GAnalyticsAuditerHelper
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        public static void AuditEvent(string i_Action)
        {
            AuditEvent(i_Action, null, null, null);
        }

        public static void AuditEvent(string i_Action, string i_Label, eEventCategories i_Category)
        {
            AuditEvent(i_Action, i_Label, null, i_Category);
        }

        public static void AuditEvent(string i_Action, string i_Label, int? i_Value, eEventCategories? i_Category)
        {
            s_Logger.LogVerbose("Audit event: category {0}, action {1}, label {2}, value {3}", i_Category, i_Action, i_Label, i_Value);
        }

        public static void AuditMediaUpload(IMediaElement i_MediaElement, eSocialNetwork i_SocialNetwork)
        {
            auditMedia("Upload", i_MediaElement, i_SocialNetwork);
        }

        public static void AuditMediaShare(IMediaElement i_MediaElement, eSocialNetwork i_SocialNetwork)
        {
            auditMedia("Share", i_MediaElement, i_SocialNetwork);
        }

        private static void auditMedia(string i_Action, IMediaElement i_MediaElement, eSocialNetwork i_SocialNetwork)
        {
            string game = i_MediaElement != null ? i_MediaElement.GameName : null;
            AuditEvent(i_Action + " to " + i_SocialNetwork, game, null, null);
        }
    }
}
