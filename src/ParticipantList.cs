/*
 * Ordered participant collection that raises OnParticipantChanged for each addition and removal.
 * Lookups use Participant equality, which compares users only. A fresh Participant built from a
 * user therefore finds the stored member, with its live role and audio mode.
 */
using System;
using System.Collections.Generic;


namespace RoundTableLogic
{
    public class ParticipantList
    {
        public event ParticipantChanged OnParticipantChanged;

        private List<Participant> m_Participants;

        public ParticipantList()
        {
            m_Participants = new List<Participant>();
        }

        public int IndexOf(Participant c)
        {
            return m_Participants.IndexOf(c);
        }
        public Participant Get(STM.Objects.IUser u)
        {
            // Builds a throwaway key from the user; its constructor reads the user's type, so u
            // must not be null. Returns the stored instance, or null when it is absent.
            Participant p = new Participant(u);
            int i = IndexOf(p);
            return (i != -1) ? m_Participants[i] : null;
        }

        public void RemoveAt(int i)
        {
            // Read before removing so the event can name it; a bad index throws here, before any
            // change or event.
            Participant c = m_Participants[i];
            m_Participants.RemoveAt(i);
            if (OnParticipantChanged != null)
                OnParticipantChanged(this, new ParticipantChangedEventArgs(c,false));
        }
        
        public Participant this[int i]
        {
            get { return m_Participants[i]; }
        }

        public void Add(Participant c)
        {
            // Add makes no duplicate check, so equal participants can be added twice, and IndexOf,
            // Get and Remove then act on the first match.
            m_Participants.Add(c);
            if (OnParticipantChanged != null)
                OnParticipantChanged(this, new ParticipantChangedEventArgs(c, true));
        }

        public void Clear()
        {
            // Events fire while members are still in the list; with no handler attached, or an
            // empty list, none are raised.
            if (OnParticipantChanged != null)
                for (int i = 0; i < m_Participants.Count; ++i)
                {
                    OnParticipantChanged(this, new ParticipantChangedEventArgs(m_Participants[i], false));
                }

            m_Participants.Clear();
        }
        public bool Contains(Participant c)
        {
            return m_Participants.Contains(c);
        }
        /// <summary>
        /// Raises a removal event even when the participant was not in the list; when it was, the
        /// event names the stored participant.
        /// </summary>
        public void Remove(Participant c)
        {
            int i = m_Participants.IndexOf(c);
            if (i != -1) c = m_Participants[i];
            m_Participants.Remove(c);
            if (OnParticipantChanged != null)
                OnParticipantChanged(this, new ParticipantChangedEventArgs(c, false));
        }
        public int Count
        {
            get { return m_Participants.Count; }
        }
    }
}
