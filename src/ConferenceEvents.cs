/*
 * Delegate signature for handlers of conference change notifications.
 */
namespace RoundTableLogic
{
    public delegate void ConferenceChanged(object sender, ConferenceChangedEventArgs e);
}
