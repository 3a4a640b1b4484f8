/*
 * Chat results and events sent to the store: unread counts, new messages and connection state
 * changes.
 */
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.BL.Interfaces.Service
{
    public interface IStoreChatCallbackAPI
    {
        void getUnreadMessagesCountSuccessCallback(long callbackId, int count);
        void getUnreadMessagesCountErrorCallback(long callbackId, string errorMsg);

        // Events

        void onUnreadMessagesCountChanged(int count);

        /// <summary>
        /// Sends the message fields one by one rather than as a message object.
        /// </summary>
        void onNewMessageArrived(string text, System.DateTime time, string userDisplayName, string userId, string serviceName);

        void onChatConnectionStateChanged(eCSConnectionStatus connectionStatus);
    }
}
