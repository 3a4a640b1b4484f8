/*
 * Enums for toast logo cropping, the kind of event OnToastEvent reports, and error codes read from
 * failure HRESULTs.
 */
namespace Ixnevia.Notifications.Toast
{
    public enum AppLogoCrop
    {
        Default, None, Circle
    };

    public enum EventType
    {
        Dismiss, ButtonClick, Error
    }

    public enum ToastEventError : int
    {
        Unknown = 0,
        NotificationsDisabled = unchecked((int)0x803E0111),
    }
}
