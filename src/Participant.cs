/*
 * Models one conference member bound to an IUser, with a role and an audio mode that each raise
 * their event only when the value actually changes. The constructor derives the starting role from
 * the user's type, so Master users become Master and all others Participant, and it starts the
 * audio mode as Silent. Setting the role to Participant also forces Silent, so handlers see the
 * role event before any audio event. Equality depends only on the user, which lets ParticipantList
 * look members up by user.
 */
using System;

using STM;
using STM.Objects;
using STM.Enums;

namespace RoundTableLogic
{
    public class Participant
    {
        public event ParticipantRoleChanged OnRoleChanged;
        public event ParticipantAudioModeChanged OnAudioModeChanged;

        // State variables
        private AudioModes m_AudioMode;
        private Roles m_Role;

        /// <summary>
        /// The hash comes from the user's string form, while Equals compares users; both ignore
        /// role, audio mode and Tag.
        /// </summary>
        public override int GetHashCode()
        {
            return m_User.ToString().GetHashCode();
        }
        public override bool Equals(object obj)
        {
            if(obj == null) return false;
            return (((Participant)obj).User.Equals(User));
        }

        private object m_Tag;

        private IUser m_User;

        public Participant(IUser a_User)
        {
            m_User = a_User;
            if (a_User.Type == UserType.Master)
                m_Role = Roles.Master;
            else
                m_Role = Roles.Participant;

            m_AudioMode = AudioModes.Silent;
        }

        public Roles Role
        {
            get { return m_Role; }
            set
            {
                if (value != m_Role)
                {
                    m_Role = value;

                    if (OnRoleChanged != null)
                        OnRoleChanged(this, new ParticipantRoleChangedEventArgs(this, m_Role));

                    if (m_Role == Roles.Participant)
                        AudioMode = AudioModes.Silent;
                }
            }
        }

        public IUser User
        {
            get { return m_User; }
        }

        public AudioModes AudioMode
        {
            get { return m_AudioMode; }
            set
            {
                // Setting the same mode again is a no-op, so demoting a participant who is already
                // Silent raises no audio event.
                if (m_AudioMode != value)
                {
                    m_AudioMode = value;

                    if (OnAudioModeChanged != null)
                        OnAudioModeChanged(this, new ParticipantAudioModeChangedEventArgs(this, m_AudioMode));
                }
            }
        }

        public object Tag
        {
            get { return m_Tag; }
            set { m_Tag = value; }
        }
    }
}
