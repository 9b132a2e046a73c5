/*
 * Event arguments naming a participant and its new audio mode, together with the handler delegate.
 * The one-argument constructor leaves Participant null; Participant's setter uses the two-argument
 * form after storing the new mode.
 */
using System;

namespace RoundTableLogic
{
    public class ParticipantAudioModeChangedEventArgs: EventArgs
    {
        public Participant Participant;
        public AudioModes AudioMode;
        public ParticipantAudioModeChangedEventArgs(AudioModes a_Mode)
        {
            AudioMode = a_Mode;
        }
        public ParticipantAudioModeChangedEventArgs(Participant a_Participant, AudioModes a_Mode)
        {
            Participant = a_Participant;
            AudioMode = a_Mode;
        }
    }
    public delegate void ParticipantAudioModeChanged(object sender, ParticipantAudioModeChangedEventArgs e);
}
