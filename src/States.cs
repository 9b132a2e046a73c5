/*
 * String keys in slash-separated path form: conference-wide values sit under Conference, while
 * per-participant role, audio mode and membership sit under ConferenceParticipant.
 */
namespace RoundTableLogic
{
    public class States
    {
        /// <summary>
        /// Conference name
        /// </summary>
        public const string ConferenceName = "Conference/Name";
        public const string ChatEnabled = "Conference/Chat";
        public const string UserRole = "ConferenceParticipant/Role";
        public const string AudioMode = "ConferenceParticipant/AudioMode";
        public const string InConference = "ConferenceParticipant/InConference";
    }
}
