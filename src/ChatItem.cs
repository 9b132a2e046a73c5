/*
 * Value type pairing a chat message text with a participant.
 */
namespace RoundTableLogic
{
    public struct ChatItem
    {
        public Participant Participant;
        public string Message;
    }
}
