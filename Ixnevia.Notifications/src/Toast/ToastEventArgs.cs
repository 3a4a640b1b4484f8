/*
 * Payload of each OnToastEvent: which toast it concerns (group and tag), the event kind, and any
 * button or error details.
 */
namespace Ixnevia.Notifications.Toast
{
    public class ToastEventArgs
    {
        public string AppID { get; set; }
        public string ToastID { get; set; }
        public string ButtonID { get; set; }
        public EventType EventType { get; set; }
        public string Error { get; set; }
        public ToastEventError ErrorCode { get; set; }
    }
}
