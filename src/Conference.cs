/*
 * Models a named conference inside a classroom, with a participant list, chat items, a
 * chat-enabled flag and an optional owner that is told about local changes. Participant and chat
 * list events are chained through the conference: first to the owner, when one is set, and then to
 * the conference's own public events, with the conference as sender. Equality and hashing use only
 * Name, so a conference built from just a name works as a lookup key in ConferenceList.
 * ConferenceList wraps a List and raises a change event after each add and removal, and once per
 * item on Clear.
 */
using System;
using System.Collections.Generic;

using STM;
using STM.Events;
using STM.Objects;

namespace RoundTableLogic
{
    public class Conference
    {
        #region constructor

        /// <summary>
        /// Name-only form: classroom, participant and chat lists stay null, so Participants,
        /// Classroom and Session throw InvalidOperationException on it, but it still compares equal
        /// to any conference with the same name.
        /// </summary>
        public Conference(string a_Name)
        {            
            #region checks
            // Null and empty names are both rejected, since Name is the whole identity used by
            // Equals and GetHashCode.
            if (a_Name == null || a_Name.Length == 0) throw new ArgumentNullException("a_Name");
            #endregion

            // vars
            m_Classroom = null;
            m_Name = a_Name;
            m_GuiName = null;            
            m_ChatEnabled = false;
            m_Owner = null;
        }

        /// <summary>
        /// Full form: creates fresh participant and chat lists and subscribes to both, so changes
        /// in either list flow through this conference's handlers.
        /// </summary>
        public Conference(STM.Objects.IClassRoom a_Class, string a_Name)
        {
            #region checks
            if (a_Class == null) throw new ArgumentNullException("a_Class");
            if (a_Name == null || a_Name.Length == 0) throw new ArgumentNullException("a_Name");
            #endregion
 
            // vars
            m_Classroom = a_Class;
            m_Name = a_Name;
            m_GuiName = null;
            m_ChatEnabled = false;
            m_Owner = null;
            m_Participants = new ParticipantList();
            m_Participants.OnParticipantChanged += new ParticipantChanged(Participants_OnParticipantChanged);
            m_ChatItems = new ChatItemList();
            // Chat messages from the list are re-raised with this conference as sender by
            // ChatItems_OnChatMessageReceived.
            m_ChatItems.OnChatMessageReceived += new ChatMessageReceived(ChatItems_OnChatMessageReceived);
        }

        #endregion

        # region events

        /// <summary>
        /// Custom accessors keep subscribers in a private delegate field so the conference can
        /// raise the event from its own handlers; each event below follows the same pattern.
        /// </summary>
        public event ParticipantChanged OnParticipantChanged
        {
            add
            {
                m_ParticipantChanged = (ParticipantChanged)Delegate.Combine(m_ParticipantChanged, value);
            }
            remove
            {
                m_ParticipantChanged = (ParticipantChanged)Delegate.Remove(m_ParticipantChanged, value);
            }
        }

        public event ParticipantRoleChanged OnParticipantRoleChanged
        {
            add
            {
                m_ParticipantRoleChanged = (ParticipantRoleChanged)Delegate.Combine(m_ParticipantRoleChanged, value);
            }
            remove
            {
                m_ParticipantRoleChanged = (ParticipantRoleChanged)Delegate.Remove(m_ParticipantRoleChanged, value);
            }
        }


        public event ParticipantAudioModeChanged OnParticipantAudioModeChanged
        {
            add
            {
                m_ParticipantAudioModeChanged = (ParticipantAudioModeChanged)Delegate.Combine(m_ParticipantAudioModeChanged, value);
            }
            remove
            {
                m_ParticipantAudioModeChanged = (ParticipantAudioModeChanged)Delegate.Remove(m_ParticipantAudioModeChanged, value);
            }
        }

        public event ChatMessageReceived OnChatMessageReceived
        {
            add
            {
                m_ChatMessageReceived = (ChatMessageReceived)Delegate.Combine(m_ChatMessageReceived, value);
            }
            remove
            {
                m_ChatMessageReceived = (ChatMessageReceived)Delegate.Remove(m_ChatMessageReceived, value);
            }
        }

        public event ChatEnabledChanged OnChatEnabledChanged
        {
            add
            {
                m_ChatEnabledChanged = (ChatEnabledChanged)Delegate.Combine(m_ChatEnabledChanged, value);
            }
            remove
            {
                m_ChatEnabledChanged = (ChatEnabledChanged)Delegate.Remove(m_ChatEnabledChanged, value);
            }
        }

        /// <summary>
        /// Forwards the chat list's event args unchanged but with this conference as sender;
        /// nothing happens when no one is subscribed.
        /// </summary>
        private void ChatItems_OnChatMessageReceived(object sender, ChatMessageEventArgs e)
        {
            if (m_ChatMessageReceived != null) m_ChatMessageReceived(this, e);
        }

        # endregion

        # region overrides

        /// <summary>
        /// Hash of Name only, which keeps it consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return m_Name.GetHashCode();
        }

        /// <summary>
        /// Two conferences are equal when their names match by ordinal string comparison;
        /// classroom, session and participants are ignored. For example, new Conference("room1")
        /// equals a listed conference named "room1", which is how ConferenceOwner finds conferences
        /// by session id.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            return ((Conference)obj).Name.Equals(this.Name);
        }

        # endregion
    
        # region class functions

        /// <summary>
        /// Write-only; while it is null, SendMessage throws and local changes reach no owner,
        /// though the public events still fire.
        /// </summary>
        public IConferenceOwner Owner
        {
            set { m_Owner = value; }
        }

        /// <summary>
        /// Throws InvalidOperationException for a name-only conference, which has no classroom and
        /// no participant list.
        /// </summary>
        public ParticipantList Participants
        {
            get
            {
                #region checks
                if (m_Classroom == null) throw new InvalidOperationException();
                #endregion
                return m_Participants;
            }
        }

        public IClassRoom Classroom
        {
            get
            {
                #region checks
                if (m_Classroom == null) throw new InvalidOperationException();
                #endregion
                return m_Classroom;
            }
        }

        /// <summary>
        /// Session is bound after construction, and both get and set require a classroom.
        /// </summary>
        public ISession Session
        {
            get
            {
                #region checks
                if (m_Classroom == null) throw new InvalidOperationException();
                #endregion
                return m_Session;
            }
            set
            {
                #region checks
                if (m_Classroom == null) throw new InvalidOperationException();
                #endregion
                m_Session = value;
            }
        }

        public string Name
        {
            get { return m_Name; }
        }

        public string GuiName
        {
            get { return m_GuiName; }
            set { m_GuiName = value; }
        }

        public ChatItemList ChatItems
        {
            get { return m_ChatItems; }
        }

        /// <summary>
        /// The text is only handed to the owner; the owner decides whether a local copy goes into
        /// ChatItems.
        /// </summary>
        public void SendMessage(string a_Msg)
        {
            #region checks
            if (m_Owner == null) throw new InvalidOperationException("Missing owner");
            #endregion
            
            m_Owner.SendChatMessage(this, a_Msg);
        }

        /// <summary>
        /// Makes the given participant Speaking. When a_SilenceTheRest is true, every other
        /// participant whose role is Participant and who is not AskingForFloor becomes Silent.
        /// Example with [A: Participant/Speaking, B: target, C: AskingForFloor] and true: A becomes
        /// Silent, B Speaking, C unchanged. With false the loop returns right after the target,
        /// leaving everyone else as they were.
        /// </summary>
        public void SetActiveSpeaker(Participant a_Participant, bool a_SilenceTheRest)
        {
            for (int i = 0; i < m_Participants.Count; i++)
            {
                if (m_Participants[i].Equals(a_Participant))
                {
                    m_Participants[i].AudioMode = AudioModes.Speaking;
                    if (!a_SilenceTheRest) return;
                }
                else if (a_SilenceTheRest && m_Participants[i].AudioMode != AudioModes.AskingForFloor && m_Participants[i].Role == Roles.Participant)
                {
                    m_Participants[i].AudioMode = AudioModes.Silent;
                }
            }
        }

        /// <summary>
        /// Setting the current value does nothing; a real change tells the owner first and then
        /// raises OnChatEnabledChanged.
        /// </summary>
        public bool ChatEnabled
        {
            get { return m_ChatEnabled; }
            set 
            {
                if (value != m_ChatEnabled)
                {
                    m_ChatEnabled = value;
                    // ConferenceOwner.SendChatEnabled skips its state write while the change is
                    // being applied from shared state, so remote updates are not echoed back.
                    if (m_Owner != null) m_Owner.SendChatEnabled(this, value);
                    if (m_ChatEnabledChanged != null) m_ChatEnabledChanged(this, new ChatEnabledChangedEventArgs(value));
                }
            }
        }

        # endregion

        # region eventchains

        /// <summary>
        /// Runs on each add or removal in the participant list: informs the owner, then attaches or
        /// detaches this conference's role and audio-mode handlers on that participant, then
        /// re-raises the event.
        /// </summary>
        private void Participants_OnParticipantChanged(object sender, ParticipantChangedEventArgs e)
        {
            if (m_Owner != null) m_Owner.ParticipantChanged(this, e.Participant, e.Added);

            if (e.Added)
            {
                e.Participant.OnRoleChanged += new ParticipantRoleChanged(p_OnRoleChanged);
                e.Participant.OnAudioModeChanged += new ParticipantAudioModeChanged(p_OnAudioModeChanged);
            }
            else
            {
                // Unsubscribing with a newly created delegate works because delegates with the
                // same target and method compare equal.
                e.Participant.OnRoleChanged -= new ParticipantRoleChanged(p_OnRoleChanged);
                e.Participant.OnAudioModeChanged -= new ParticipantAudioModeChanged(p_OnAudioModeChanged);
            }
            if (m_ParticipantChanged != null) m_ParticipantChanged(this, e);
        }

        /// <summary>
        /// sender must be the Participant whose mode changed; it is cast and wrapped in new args so
        /// subscribers see this conference as sender.
        /// </summary>
        private void p_OnAudioModeChanged(object sender, ParticipantAudioModeChangedEventArgs e)
        {
            if (m_Owner != null) m_Owner.AudioModeChanged(this, e.Participant);
            if (m_ParticipantAudioModeChanged != null) m_ParticipantAudioModeChanged(this, new ParticipantAudioModeChangedEventArgs((Participant)sender, e.AudioMode));
        }

        private void p_OnRoleChanged(object sender, ParticipantRoleChangedEventArgs e)
        {
            if (m_Owner != null) m_Owner.RoleChanged(this, e.Participant);
            if (m_ParticipantRoleChanged != null) m_ParticipantRoleChanged(this, new ParticipantRoleChangedEventArgs((Participant)sender, e.Role));
        }

        # endregion

        #region variables

        /// <summary>
        /// Opaque slot for callers; this class never reads it.
        /// </summary>
        public object Tag
        {
            get { return m_Tag; }
            set { m_Tag = value; }
        }

        public double VolumeGain
        {
            get { return m_VolumeGain; }
            set { m_VolumeGain = value; }
        }

        private object m_Tag;

        /// <summary>
        /// Subscriber chains for the public events above; each is null while it has no subscribers.
        /// </summary>
        private ParticipantChanged m_ParticipantChanged;

        private ParticipantRoleChanged m_ParticipantRoleChanged;

        private ParticipantAudioModeChanged m_ParticipantAudioModeChanged;

        private ChatMessageReceived m_ChatMessageReceived;

        private ChatEnabledChanged m_ChatEnabledChanged;

        /// <summary>
        /// Receives local chat, chat-enabled, participant, role and audio-mode changes so they can
        /// be published.
        /// </summary>
        private IConferenceOwner m_Owner;

        private bool m_ChatEnabled;

        private string m_Name;

        /// <summary>
        /// Display name kept apart from Name and not part of equality.
        /// </summary>
        private string m_GuiName;        

        private IClassRoom m_Classroom;

        private ISession m_Session;

        private ParticipantList m_Participants;

        private ChatItemList m_ChatItems;

        private double m_VolumeGain;

        #endregion
    }

    /// <summary>
    /// Added is true for an add and false for any removal, including each item reported by Clear.
    /// </summary>
    public class ConferenceChangedEventArgs : EventArgs
    {
        public ConferenceChangedEventArgs(Conference a_Conference, bool a_Added)
        {
            Added = a_Added;
            Conference = a_Conference;
        }

        public bool Added;
        public Conference Conference;
    }

    /// <summary>
    /// Keeps conferences in insertion order; lookups go through Conference.Equals, so they match by
    /// name.
    /// </summary>
    public class ConferenceList
    {
        public ConferenceList()
        {
            m_Conferences = new List<Conference>();
        }

        public event ConferenceChanged OnConferenceChanged
        {
            add
            {
                m_ConferenceChanged = (ConferenceChanged)Delegate.Combine(m_ConferenceChanged, value);
            }
            remove
            {
                m_ConferenceChanged = (ConferenceChanged)Delegate.Remove(m_ConferenceChanged, value);
            }
        }

        public int IndexOf(Conference c)
        {
            return m_Conferences.IndexOf(c);
        }

        /// <summary>
        /// The conference is read before removal so the event can carry it; an out-of-range index
        /// throws before anything is removed or raised.
        /// </summary>
        public void RemoveAt(int i)
        {
            Conference c = m_Conferences[i];
            m_Conferences.RemoveAt(i);
            if (m_ConferenceChanged != null) m_ConferenceChanged(this, new ConferenceChangedEventArgs(c, false));
        }

        public Conference this[int i]
        {
            get { return m_Conferences[i]; }
        }

        /// <summary>
        /// Reading Classroom already throws InvalidOperationException for a name-only conference,
        /// so only conferences built with a classroom get added.
        /// </summary>
        public void Add(Conference c)
        {
            #region checks
            if (c.Classroom == null) throw new InvalidOperationException();
            #endregion

            m_Conferences.Add(c);
            if (m_ConferenceChanged != null) m_ConferenceChanged(this, new ConferenceChangedEventArgs(c, true));
        }

        /// <summary>
        /// Removal events are raised for each conference while the list is still intact, and the
        /// list is emptied afterwards.
        /// </summary>
        public void Clear()
        {
            if (m_ConferenceChanged != null)
            {
                for (int i = 0; i < m_Conferences.Count; i++)
                {
                    m_ConferenceChanged(this, new ConferenceChangedEventArgs(m_Conferences[i], false));
                }
            }
            m_Conferences.Clear();
        }

        public bool Contains(Conference c)
        {
            return m_Conferences.Contains(c);
        }

        /// <summary>
        /// List.Remove deletes the first conference with an equal name, then the removal event is
        /// raised with c.
        /// </summary>
        public void Remove(Conference c)
        {
            m_Conferences.Remove(c);
            if (m_ConferenceChanged != null) m_ConferenceChanged(this, new ConferenceChangedEventArgs(c, false));
        }

        public int Count
        {
            get { return m_Conferences.Count; }
        }
        
        // variables

        private List<Conference> m_Conferences;

        private ConferenceChanged m_ConferenceChanged;
    }
}
