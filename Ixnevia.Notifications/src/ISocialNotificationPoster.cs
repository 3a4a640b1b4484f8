/*
 * Declares the three callbacks a share flow reports through: start, failure with a retry context,
 * and success with the share action's context.
 */
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.Enums.Social;

namespace Ixnevia.Notifications
{
    public interface ISocialNotificationPoster
    {
        void PostShareNotificationStart(IShareAccountService sender, ShareMediaType type);

        void PostShareNotificationFail(IShareAccountService sender, ShareMediaType type, object retryContext);

        void PostShareNotificationSuccess(IShareAccountService sender, ShareMediaType type, object shareActionContext);
    }
}
