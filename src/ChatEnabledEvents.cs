namespace RoundTableLogic
{
    /// <summary>
    /// Signature for handlers told that chat was switched on or off.
    /// </summary>
    public delegate void ChatEnabledChanged(object sender, ChatEnabledChangedEventArgs e);
}
