/*
 * Event arguments wrapping one ChatItem, shared by two delegates with identical signatures for
 * received and sent chat messages.
 */
namespace RoundTableLogic
{
    public class ChatMessageEventArgs : System.EventArgs
    {
        public ChatItem ChatItem;
        public ChatMessageEventArgs(ChatItem a_ChatItem)
        {
            ChatItem = a_ChatItem;
        }
    }

    public delegate void ChatMessageReceived(object sender, ChatMessageEventArgs e);
    public delegate void ChatMessageSend(object sender, ChatMessageEventArgs e);
}
