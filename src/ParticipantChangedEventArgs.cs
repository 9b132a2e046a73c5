/*
 * Event arguments reporting that a participant joined or left, together with the handler delegate;
 * ParticipantList raises it from Add, Remove, RemoveAt and Clear.
 */
using System;

namespace RoundTableLogic
{
    public class ParticipantChangedEventArgs : System.EventArgs
    {
        public Participant Participant;
        public bool Added; // removed when false
        public ParticipantChangedEventArgs(Participant a_Participant, bool a_Added)
        {
            Added = a_Added;
            Participant = a_Participant;
        }
    }

    public delegate void ParticipantChanged(object sender, ParticipantChangedEventArgs e);
}
