namespace RoundTableLogic
{
    /// <summary>
    /// Received and send notifications share one argument type, ChatMessageEventArgs.
    /// </summary>
    public delegate void ChatMessageReceived(object sender, ChatMessageEventArgs e);
    public delegate void ChatMessageSend(object sender, ChatMessageEventArgs e);
}
