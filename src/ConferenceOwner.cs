/*
 * Keeps a ConferenceList in step with sessions held by the state manager, in one of two modes. A
 * creator instance creates and deletes sessions as conferences are added and removed, and writes
 * conference name, chat-enabled, role and audio-mode values into shared state. A non-creator
 * instance builds its conferences and participants from those shared values. Local changes arrive
 * through the IConferenceOwner callbacks, remote ones through state manager events and property
 * hooks. Lists of managed thread ids mark a thread that is applying a remote change, so that
 * callbacks it triggers on that same thread are not written back.
 */
using System;
using System.Collections.Generic;

using STM.Objects;
using STM.Events;
using STM;

namespace RoundTableLogic
{
    // owner
    public class ConferenceOwner : IConferenceOwner
    {
        # region Constructor

        
        /// <summary>
        /// Non-creator instance: it mirrors conferences found in shared state instead of creating
        /// sessions.
        /// </summary>
        public ConferenceOwner(IStateManager a_STM) 
        {
            m_Creator = false;
            Init(a_STM);
        }

        public ConferenceOwner(IStateManager a_STM, bool a_Creator)
        {
            m_Creator = a_Creator;
            Init(a_STM);
        }

        /// <summary>
        /// The handlers read the thread-id lists, so these are built before any subscription is
        /// made.
        /// </summary>
        private void Init(IStateManager a_STM)
        {
            #region checks
            if (a_STM == null) throw new ArgumentNullException("a_STM");
            #endregion

            // vars
            m_ChatThreads = new List<int>();
            m_RoleThreads = new List<int>();
            m_AudioModeThreads = new List<int>();
            m_ChatEnabledThreads = new List<int>();
                        
            // variables
            m_STM = a_STM;                      
            // m_Me is the local user; it is compared with participant users and with the creator
            // of incoming state, so this instance can skip its own writes.
            m_STM.WhoAmI(ref m_Me);
            m_Conferences = new ConferenceList();
            // Adding or removing a conference in this list is what drives session creation and
            // deletion when this instance is the creator.
            m_Conferences.OnConferenceChanged += new ConferenceChanged(Conferences_OnConferenceChanged);

            // top level stm events
            m_STM.Events.eventClassRoomSessionChanged += new STMClassRoomSessionChanged(Events_eventClassRoomSessionChanged);
            m_STM.Events.eventSessionUserChanged += new STMSessionUserChanged(Events_eventSessionUserChanged);
            m_STM.CommonOperationsInterface.Events.eventSessionObjectReceived += new STMSessionObjectReceived(CommonOperations_eventSessionObjectReceived);

            // property hook events
            m_STM.Events.HookProperty(StringTable.au(61450839), new STMSessionPropertyChanged(Events_eventConferenceNamePropertyChanged));
            m_STM.Events.HookProperty(StringTable.au(61450913), new STMSessionPropertyChanged(Events_eventChatEnabledPropertyChanged));
            m_STM.Events.HookProperty(StringTable.au(61450939), new STMUserPropertyChanged(Events_eventUserRolePropertyChanged));
            m_STM.Events.HookProperty(StringTable.au(61450904), new STMUserPropertyChanged(Events_eventUserAudioModePropertyChanged));
            m_STM.Events.HookProperty("STM_VOLUME", new STMUserPropertyChanged(Events_eventUserVolumePropertyChanged));
        }
      
        
        # endregion

        # region class functions

        public ConferenceList Conferences
        {
            get { return m_Conferences; }
        }

        /// <summary>
        /// For each conference, marks the first participant whose user is the local user as
        /// AskingForFloor; break leaves only the inner loop, so every conference the local user is
        /// in gets updated.
        /// </summary>
        public void AskForFloor()
        {
            for (int i = 0; i < Conferences.Count; i++)
            {
                for (int j = 0; j < Conferences[i].Participants.Count; j++)
                {
                    if (Conferences[i].Participants[j].User != null && Conferences[i].Participants[j].User.Equals(m_Me))
                    {
                        Conferences[i].Participants[j].AudioMode = AudioModes.AskingForFloor;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Reverts AskingForFloor to Silent in each conference; a local participant in any other
        /// mode, such as Speaking, is left unchanged.
        /// </summary>
        public void CancelAskForFloor()
        {
            for (int i = 0; i < Conferences.Count; i++)
            {
                for (int j = 0; j < Conferences[i].Participants.Count; j++)
                {
                    if (Conferences[i].Participants[j].User != null && Conferences[i].Participants[j].User.Equals(m_Me))
                    {
                        if (Conferences[i].Participants[j].AudioMode != AudioModes.AskingForFloor) break;
                        Conferences[i].Participants[j].AudioMode = AudioModes.Silent;
                        break;
                    }
                }
            }
        }


        # endregion

        # region eventchains stateowner
        

        /// <summary>
        /// Creator only: an added conference gets a new writable session named after it, and a
        /// removed one has its session deleted. Session is not set here; it is bound when the
        /// session-entered event arrives. A NullReferenceException is swallowed.
        /// </summary>
        private void Conferences_OnConferenceChanged(object sender, ConferenceChangedEventArgs e)
        {            
            try
            {
                if (e.Added)
                {                    
                    if (m_Creator)
                    {
                        m_STM.CommonOperationsInterface.CreateSession(e.Conference.Classroom, e.Conference.Name, STM.Enums.SessionType.Writable);
                    }
                }
                else
                {
                    if (m_Creator)
                    {
                        m_STM.CommonOperationsInterface.DeleteSession(e.Conference.Classroom, e.Conference.Session);
                    }
                }
            }
            catch (NullReferenceException)
            {
                // in case something is wrong, thats okay
            }
        }

        # endregion

        # region eventchains conferenceowner

        /// <summary>
        /// Sends the text as a Message packet to the conference session, then adds a local ChatItem
        /// for the local user's participant entry. If the local user is not in c.Participants, the
        /// packet is still sent but no local item is added.
        /// </summary>
        public void SendChatMessage(Conference c, string m)
        {
            // Returns at once when this thread is already inside the AddItem call below, so a chat
            // subscriber that calls SendMessage during that call does not send again.
            lock (m_ChatThreads) if (m_ChatThreads.Contains(System.Threading.Thread.CurrentThread.ManagedThreadId)) return;

            ChatPacket cp = new ChatPacket();
            cp.Type = ChatPacketType.Message;
            cp.Message = m;
            m_STM.CommonOperationsInterface.SendObject(c.Classroom, c.Session, cp);        

            Participant p = new Participant(m_Me);
            int inx = c.Participants.IndexOf(p);
            if (inx == -1) return;
            p = c.Participants[inx];
            ChatItem item = new ChatItem();
            item.Message = m;
            item.Participant = p;
            try
            {
                // The id is registered only around AddItem and removed in finally, so an exception
                // from a handler cannot leave the guard set.
                lock (m_ChatThreads) m_ChatThreads.Add(System.Threading.Thread.CurrentThread.ManagedThreadId);
                c.ChatItems.AddItem(item);
            }
            finally
            {
                lock (m_ChatThreads) m_ChatThreads.Remove(System.Threading.Thread.CurrentThread.ManagedThreadId);
            }
        }

        /// <summary>
        /// Only a creator publishes the flag, as a session property visible to all and not
        /// inherited. The write is skipped while this thread applies a chat-enabled value from
        /// shared state, which stops the setter from echoing it back.
        /// </summary>
        public void SendChatEnabled(Conference c, bool b)
        {
            if (!m_Creator) return;

            bool inside;
            lock (m_ChatEnabledThreads) inside = m_ChatEnabledThreads.Contains(System.Threading.Thread.CurrentThread.ManagedThreadId);
            if (!inside)
            {
                PropertyBag pb = new PropertyBag();
                pb.Add(StringTable.au(61450913), b);
                pb.VisibleToAll = true;
                pb.Inherit = false;
                m_STM.CommonOperationsInterface.SetState(c.Classroom, c.Session, pb);
            }
        }

        /// <summary>
        /// Creator only: for an added participant, writes role, audio mode and conference name into
        /// the user's state (visible to all, inherited) and adds the user to the session; for a
        /// removal, takes the user out of the session. A NullReferenceException, for example from a
        /// participant without a User, is swallowed.
        /// </summary>
        public void ParticipantChanged(Conference c, Participant p, bool b)
        {
            try
            {
                if (!m_Creator) return;
                if (b)
                {
                    // On a creator, the local user becomes Master; the thread is registered in
                    // m_RoleThreads so that a RoleChanged call reached from this set on the same
                    // thread returns without writing, since the bag below already carries the
                    // role.
                    if (m_Creator && p.User.Equals(m_Me))
                    {
                        lock (m_RoleThreads) m_RoleThreads.Add(System.Threading.Thread.CurrentThread.ManagedThreadId);
                        try
                        {
                            p.Role = Roles.Master;
                        }
                        finally
                        {
                            lock (m_RoleThreads) m_RoleThreads.Remove(System.Threading.Thread.CurrentThread.ManagedThreadId);
                        }
                        
                    }
                    PropertyBag pb = new PropertyBag();
                    pb.Add(StringTable.au(61450939), (int)p.Role);
                    pb.Add(StringTable.au(61450904), (int)p.AudioMode);
                    // A non-creator later checks this user property to decide which session users
                    // become participants.
                    pb.Add(StringTable.au(61450964), c.Name);
                    pb.VisibleToAll = true;
                    pb.Inherit = true;
                    m_STM.CommonOperationsInterface.SetState(c.Classroom, p.User, pb);
                    m_STM.CommonOperationsInterface.AddUserToSession(c.Classroom, c.Session, p.User);

                }
                else
                {
                    m_STM.CommonOperationsInterface.RemoveUserFromSession(c.Classroom, c.Session, p.User);
                }
            }
            catch (NullReferenceException)
            {
                // in case something is wrong, thats okay
            }
        }

        /// <summary>
        /// Guarded by m_AudioModeThreads so a mode applied from shared state is not written back.
        /// It first sets one audio property on the user in this session, false when the participant
        /// is Speaking and true for every other mode. It then publishes the mode as an int in the
        /// user's state, visible to all and inherited.
        /// </summary>
        public void AudioModeChanged(Conference c, Participant p)
        {
            try
            {
                lock (m_AudioModeThreads) if (m_AudioModeThreads.Contains(System.Threading.Thread.CurrentThread.ManagedThreadId)) return;

                PropertyBag pb;
                if (p.AudioMode == AudioModes.Speaking)
                {
                    pb = new PropertyBag();
                    pb.Add(StringTable.au(61451069), false);
                    pb.Inherit = true;
                    m_STM.AudioOperationsInterface.SetProperties(c.Classroom, p.User, c.Session, pb, STM.Enums.UtilPropertySetType.Normal);
                }
                else
                {
                    pb = new PropertyBag();
                    pb.Add(StringTable.au(61451069), true);
                    pb.Inherit = true;
                    m_STM.AudioOperationsInterface.SetProperties(c.Classroom, p.User, c.Session, pb, STM.Enums.UtilPropertySetType.Normal);
                }

                pb = new PropertyBag();
                pb.Add(StringTable.au(61450904), Convert.ToInt32(p.AudioMode));
                pb.VisibleToAll = true;
                pb.Inherit = true;
                m_STM.CommonOperationsInterface.SetState(c.Classroom, p.User, pb);
            }
            catch (NullReferenceException)
            {
            }
        }

        /// <summary>
        /// Publishes the participant's role as an int in the user's state, unless this thread is
        /// applying a role taken from shared state.
        /// </summary>
        public void RoleChanged(Conference c, Participant p)
        {
            lock (m_RoleThreads) if (m_RoleThreads.Contains(System.Threading.Thread.CurrentThread.ManagedThreadId)) return;

            PropertyBag pb = new PropertyBag();
            pb.Add(StringTable.au(61450939), (int)p.Role);
            pb.VisibleToAll = true;
            pb.Inherit = true;
            try
            {
                m_STM.CommonOperationsInterface.SetState(c.Classroom, p.User, pb);
            }
            catch (NullReferenceException)
            {
            }
        }


        #endregion

        # region eventchains STM


        #region participant/conference handling

        /// <summary>
        /// Handles objects sent to a session. It ignores anything that is not a ChatPacket, packets
        /// for an unknown session id, and packets from a user who is not a participant of that
        /// conference.
        /// </summary>
        private void CommonOperations_eventSessionObjectReceived(IUser user, IClassRoom classRoom, ISession session, object o)
        {
            ChatPacket packet;

            try
            {
                packet = (ChatPacket)o;
            }
            catch (InvalidCastException)
            {
                // unknown packet type .. abort
                return;
            }

            // A name-only conference serves as the search key, because Conference equality
            // compares names only.
            Conference c = new Conference(session.SessionId);
            int inx = Conferences.IndexOf(c);
            if (inx == -1) return;
            c = Conferences[inx];

            Participant p = new Participant(user);
            inx = c.Participants.IndexOf(p);
            if (inx == -1) return;
            p = c.Participants[inx];


            switch (packet.Type)
            {
                case ChatPacketType.Enable:
                    // Goes through the ChatEnabled setter, so OnChatEnabledChanged fires and, when
                    // the conference has a creator owner, the flag is also published as a session
                    // property.
                    c.ChatEnabled = packet.Enable;
                    break;


                case ChatPacketType.Message:
                    ChatItem item = new ChatItem();
                    item.Participant = p;
                    item.Message = packet.Message;

                    c.ChatItems.AddItem(item);
                    break;

                // Clear packets are accepted but change nothing.
                case ChatPacketType.Clear:
                    break;

            }
        }

        /// <summary>
        /// Tracks users joining or leaving a known session; users with no published role are
        /// ignored entirely. On set, a non-creator adds a participant with the published role and
        /// audio mode, or Silent when no mode is published. On delete, both modes remove the
        /// participant.
        /// </summary>
        private void Events_eventSessionUserChanged(IClassRoom classRoom, ISession session, IUser user, STM.Enums.StateOperation op)
        {
            Conference dummyConf = new Conference(classRoom, session.SessionId);

            int inx = Conferences.IndexOf(dummyConf);
            if (inx == -1) return;

            if (user.StateListInterface.GetProperty(StringTable.au(61450939)) == null)
            {
                return;
            }

            object o = user.StateListInterface.GetProperty(StringTable.au(61450904));
            if (!m_Creator)
            {
                Roles r = (Roles)Convert.ToInt32(user.StateListInterface.GetProperty(StringTable.au(61450939)));
                AudioModes am = (o != null) ? (AudioModes)Convert.ToInt32(o) : AudioModes.Silent;

                if (op == STM.Enums.StateOperation.set)
                {
                    Participant p = new Participant(user);
                    p.Role = r;
                    p.AudioMode = am;
                    Conferences[inx].Participants.Add(p);
                }
            }

            if (op == STM.Enums.StateOperation.delete)
            {
                Participant p = new Participant(user);

                Conferences[inx].Participants.Remove(p);
            }            
        }

        # endregion

        #region conference handling

        /// <summary>
        /// On enter, the first arrival binds the session and this owner to the matching conference;
        /// later enters are ignored because Session is already set. Any operation other than enter
        /// or set removes the conference, which on a creator also deletes its session.
        /// </summary>
        private void Events_eventClassRoomSessionChanged(IClassRoom classRoom, ISession session, STM.Enums.StateOperation op)
        {
            int nr = Conferences.IndexOf(new Conference(classRoom, session.SessionId));

            if (nr == -1) return;

            if (op == STM.Enums.StateOperation.enter)
            {
                if (Conferences[nr].Session != null) return;

                Conferences[nr].Session = session;
                Conferences[nr].Owner = this;

                // A creator publishes the conference name on the session, then replays the add for
                // every participant already listed, so that each is written to state and added to
                // the session now that Session is set.
                if (m_Creator) 
                {
                    PropertyBag p = new PropertyBag();
                    p.Add(StringTable.au(61450839), Conferences[nr].Name);
                    p.VisibleToAll = true;
                    p.Inherit = false;
                    try
                    {
                        m_STM.CommonOperationsInterface.SetState(Conferences[nr].Classroom, Conferences[nr].Session, p);
                    }
                    catch (NullReferenceException)
                    {
                    }

                    for (int i = 0; i < Conferences[nr].Participants.Count; i++)
                    {
                        ParticipantChanged(Conferences[nr], Conferences[nr].Participants[i], true);
                    }
                }
            }
            else if (op != STM.Enums.StateOperation.set)
            {
                Conferences.Remove(Conferences[nr]);
            }	
        }

        /// <summary>
        /// Non-creators only. A set of the conference-name property creates a conference named by
        /// the value, binds session and owner, and adds each session user that carries the
        /// conference-name user property. Any other operation removes the conference with that
        /// name.
        /// </summary>
        private void Events_eventConferenceNamePropertyChanged(IClassRoom cRoom, ISession session, string key, IStateList sl, STM.Enums.StateOperation op)
        {
            Conference c;
            if (op == STM.Enums.StateOperation.set)
            {
                if (!m_Creator)
                {
                    c = new Conference(cRoom, (string)sl.Value);
                    c.Session = session;
                    c.Owner = this;
                    Conferences.Add(c);

                    // The session object is cast to IUserListOwner to enumerate its users.
                    IUserListOwner users = (IUserListOwner)session;
                    for (int i = 0; i < users.UserListInterface.Count; i++)
                    {
                        Participant p = new Participant(users.UserListInterface.GetUserInterface(i));
                        if (p.User.StateListInterface.GetProperty(StringTable.au(61450964)) != null)
                        {
                            c.Participants.Add(p);
                        }
                    }
                }
            }
            else if (!m_Creator)
            {
                c = new Conference(cRoom, (string)sl.Value);
                Conferences.Remove(c);
            }
        }

        #endregion

        #region state handling

        /// <summary>
        /// Ignores state this instance wrote itself; otherwise applies the value on set and turns
        /// chat off on any other operation. The thread is registered in m_ChatEnabledThreads so the
        /// resulting SendChatEnabled call does not write the value back.
        /// </summary>
        private void Events_eventChatEnabledPropertyChanged(IClassRoom cRoom, ISession session, string key, IStateList sl, STM.Enums.StateOperation op)
        {
            if (sl.Creator.Equals(m_Me)) return;

            Conference dummyConf = new Conference(session.SessionId);
            int inx = Conferences.IndexOf(dummyConf);
            if (inx == -1) return;
            Conference c = Conferences[inx];

            try
            {
                lock (m_ChatEnabledThreads) m_ChatEnabledThreads.Add(System.Threading.Thread.CurrentThread.ManagedThreadId);
                if (op == STM.Enums.StateOperation.set) 
                {                    
                    c.ChatEnabled = Convert.ToBoolean(sl.Value);
                }
                else 
                {
                    c.ChatEnabled = false;
                }
            }
            finally
            {
                lock (m_ChatEnabledThreads) m_ChatEnabledThreads.Remove(System.Threading.Thread.CurrentThread.ManagedThreadId);
            }
        }

        # endregion

        # region state handling

        /// <summary>
        /// Applies another user's published role to that user's first participant entry in each
        /// conference. The thread id is registered first and removed in finally, even when a
        /// non-set operation returns early.
        /// </summary>
        private void Events_eventUserRolePropertyChanged(IClassRoom cRoom, IUser user, string key, IStateList sl, STM.Enums.StateOperation op)
        {
            if (sl.Creator.Equals(m_Me)) return;
            
            try
            {
                lock (m_RoleThreads) m_RoleThreads.Add(System.Threading.Thread.CurrentThread.ManagedThreadId);

                if (op != STM.Enums.StateOperation.set) return;

                for (int i = 0; i < Conferences.Count; i++)
                {
                    for (int j = 0; j < Conferences[i].Participants.Count; j++)
                    {
                        if (Conferences[i].Participants[j].User != null && Conferences[i].Participants[j].User.Equals(user))
                        {
                            Conferences[i].Participants[j].Role = (Roles)Convert.ToInt32(sl.Value);
                            break;
                        }
                    }
                }
            }
            finally
            {
                lock (m_RoleThreads) m_RoleThreads.Remove(System.Threading.Thread.CurrentThread.ManagedThreadId);
            }
        }

        /// <summary>
        /// Reacts only to volume changes for the local user. In the first conference where the
        /// local participant is Speaking, AudioModeChanged re-sends its audio properties;
        /// otherwise, if that participant is Chairman, it is made Speaking. Setting i to Count plus
        /// break ends both loops after one such conference, while a participant matching neither
        /// case lets the search go on to the next conference.
        /// </summary>
        private void Events_eventUserVolumePropertyChanged(IClassRoom cRoom, IUser user, string key, IStateList sl, STM.Enums.StateOperation op)
        {
            if (!user.Equals(m_Me)) return;
            try
            {
                if (op == STM.Enums.StateOperation.set)
                {
                    for (int i = 0; i < Conferences.Count; i++)
                    {
                        for (int j = 0; j < Conferences[i].Participants.Count; j++)
                        {
                            if (Conferences[i].Participants[j].User != null && Conferences[i].Participants[j].User.Equals(user))
                            {
                                if (Conferences[i].Participants[j].AudioMode == AudioModes.Speaking)
                                {
                                    AudioModeChanged(Conferences[i], Conferences[i].Participants[j]);
                                    i = Conferences.Count;
                                    break;
                                }
                                else if (Conferences[i].Participants[j].Role == Roles.Chairman)
                                {
                                    Conferences[i].Participants[j].AudioMode = AudioModes.Speaking;
                                    i = Conferences.Count;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (NullReferenceException)
            {
                // for cache stuff .. happens sometimes .. i think thats okay
            }
        }


        /// <summary>
        /// Applies another user's published audio mode to matching participant entries; registering
        /// the thread makes an AudioModeChanged call reached from these sets on this thread return
        /// early.
        /// </summary>
        private void Events_eventUserAudioModePropertyChanged(IClassRoom cRoom, IUser user, string key, IStateList sl, STM.Enums.StateOperation op)
        {

            if (sl.Creator.Equals(m_Me)) return;

            try
            {

                // add thread since we modify a stm slot

                lock (m_AudioModeThreads) m_AudioModeThreads.Add(System.Threading.Thread.CurrentThread.ManagedThreadId);
                if (op == STM.Enums.StateOperation.set)
                {
                    for (int i = 0; i < Conferences.Count; i++)
                    {
                        for (int j = 0; j < Conferences[i].Participants.Count; j++)
                        {
                            if (Conferences[i].Participants[j].User != null && Conferences[i].Participants[j].User.Equals(user))
                            {
                                Conferences[i].Participants[j].AudioMode = (AudioModes)Convert.ToInt32(sl.Value);
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                lock (m_AudioModeThreads) m_AudioModeThreads.Remove(System.Threading.Thread.CurrentThread.ManagedThreadId);
            }
        }

        # endregion

        # endregion


        # region member vars

        /// <summary>
        /// Ids of threads currently inside a local chat add; SendChatMessage returns at once for
        /// them.
        /// </summary>
        private List<int> m_ChatThreads;

        /// <summary>
        /// Ids of threads applying a role from state or setting the creator's Master role;
        /// RoleChanged skips them.
        /// </summary>
        private List<int> m_RoleThreads;
        
        /// <summary>
        /// Ids of threads applying an audio mode from state; AudioModeChanged skips them.
        /// </summary>
        private List<int> m_AudioModeThreads;

        /// <summary>
        /// Ids of threads applying chat-enabled from state; SendChatEnabled skips its write for
        /// them.
        /// </summary>
        private List<int> m_ChatEnabledThreads; 

        private IStateManager m_STM;

        private IUser m_Me;        

        private ConferenceList m_Conferences;

        /// <summary>
        /// True when this instance creates and deletes sessions and publishes shared state; false
        /// when it mirrors conferences from that state.
        /// </summary>
        private bool m_Creator;

        # endregion
    }

}
