/*
 * Event arguments naming a participant and its role, together with the handler delegate.
 */
using System;

namespace RoundTableLogic
{
    public class ParticipantRoleChangedEventArgs : EventArgs
    {
        public Participant Participant;
        public Roles Role;
        public ParticipantRoleChangedEventArgs(Roles a_Role) 
        {
            Role = a_Role;
        }
        public ParticipantRoleChangedEventArgs(Participant a_Participant, Roles a_Role) 
        {
            Participant = a_Participant;
            // Role is read from the participant, not from a_Role; Participant's setter stores the
            // new role first, so the two agree there.
            Role = a_Participant.Role;
        }
    }
    public delegate void ParticipantRoleChanged(object sender, ParticipantRoleChangedEventArgs e);
}
