/*
 * Event arguments carrying the new chat enabled flag, together with the matching handler delegate.
 */
namespace RoundTableLogic
{
    public class ChatEnabledChangedEventArgs : System.EventArgs
    {
        public bool Enabled;
        public ChatEnabledChangedEventArgs(bool a_Enabled)
        {
            Enabled = a_Enabled;
        }
    }

    public delegate void ChatEnabledChanged(object sender, ChatEnabledChangedEventArgs e);
}
