/*
 * Empty event arguments and handler delegate for a chat-cleared notification.
 */
namespace RoundTableLogic
{
    public class ChatClearedEventArgs : System.EventArgs
    {
    }

    public delegate void ChatCleared(object sender, ChatClearedEventArgs e);
}
