/*
 * Opens the chat window and asks for the unread count, answered by callbackId.
 */
namespace IxneVia.BL.Interfaces.Service
{
    public interface IDockChatAPI
    {
        void openChatWindow();

        void getUnreadMessagesCount(long callbackId);
    }
}
