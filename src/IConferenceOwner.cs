/*
 * Callback contract for a conference owner: three request methods covering chat messages, chat
 * enabling and participant changes, plus two notifications for audio mode and role.
 */
namespace RoundTableLogic
{
    public interface IConferenceOwner
    {
        // DSM request functions
        void SendChatMessage(Conference c, string m);
        void SendChatEnabled(Conference c, bool b);
        void ParticipantChanged(Conference c, Participant p, bool b);

        // DSM notification functions
        void AudioModeChanged(Conference c, Participant p);
        void RoleChanged(Conference c, Participant p);
    }
    
}
