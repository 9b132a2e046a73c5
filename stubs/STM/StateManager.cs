// Stand-in for the state manager (STM) library, which can't be had here: one client of a ClassRoom,
// in memory, in one process. Every change is handed at once, on the caller's thread, to every
// client of that classroom in the order they were made.
using System.Collections.Generic;

using STM.Enums;
using STM.Events;
using STM.Objects;

namespace STM
{
    public interface IStateManager
    {
        void WhoAmI(ref IUser a_User);
        StateManagerEvents Events { get; }
        CommonOperations CommonOperationsInterface { get; }
        AudioOperations AudioOperationsInterface { get; }
    }

    public class StateManager : IStateManager
    {
        private IUser m_Me;
        private StateManagerEvents m_Events;
        private CommonOperations m_CommonOperations;
        private AudioOperations m_AudioOperations;

        public StateManager(ClassRoom a_ClassRoom, IUser a_Me)
        {
            m_Me = a_Me;
            m_Events = new StateManagerEvents();
            m_CommonOperations = new CommonOperations(a_Me);
            m_AudioOperations = new AudioOperations(a_Me);
            a_ClassRoom.Clients.Add(this);
        }

        public void WhoAmI(ref IUser a_User)
        {
            a_User = m_Me;
        }

        public StateManagerEvents Events
        {
            get { return m_Events; }
        }

        public CommonOperations CommonOperationsInterface
        {
            get { return m_CommonOperations; }
        }

        public AudioOperations AudioOperationsInterface
        {
            get { return m_AudioOperations; }
        }
    }

    /// <summary>
    /// Keys and values in the order they were added.
    /// </summary>
    public class PropertyBag
    {
        private List<string> m_Keys;
        private List<object> m_Values;
        private bool m_VisibleToAll;
        private bool m_Inherit;

        public PropertyBag()
        {
            m_Keys = new List<string>();
            m_Values = new List<object>();
        }

        public void Add(string a_Key, object a_Value)
        {
            m_Keys.Add(a_Key);
            m_Values.Add(a_Value);
        }

        public bool VisibleToAll
        {
            get { return m_VisibleToAll; }
            set { m_VisibleToAll = value; }
        }

        public bool Inherit
        {
            get { return m_Inherit; }
            set { m_Inherit = value; }
        }

        internal List<StateEntry> Store(StateList a_List, IUser a_Creator)
        {
            List<StateEntry> entries = new List<StateEntry>();
            for (int i = 0; i < m_Keys.Count; i++)
                entries.Add(a_List.Set(m_Keys[i], m_Values[i], a_Creator));
            return entries;
        }

        internal string Key(int a_Index)
        {
            return m_Keys[a_Index];
        }
    }

    public class CommonOperations
    {
        private IUser m_Me;
        private CommonOperationsEvents m_Events;

        internal CommonOperations(IUser a_Me)
        {
            m_Me = a_Me;
            m_Events = new CommonOperationsEvents();
        }

        public CommonOperationsEvents Events
        {
            get { return m_Events; }
        }

        #region sessions

        public ISession CreateSession(IClassRoom a_ClassRoom, string a_Name, SessionType a_Type)
        {
            ClassRoom room = (ClassRoom)a_ClassRoom;
            Session session = new Session(a_Name);
            room.Sessions.Add(session);
            for (int i = 0; i < room.Clients.Count; i++)
                room.Clients[i].Events.RaiseClassRoomSessionChanged(room, session, StateOperation.enter);
            return session;
        }

        public void DeleteSession(IClassRoom a_ClassRoom, ISession a_Session)
        {
            ClassRoom room = (ClassRoom)a_ClassRoom;
            if (!room.Sessions.Remove(a_Session)) return;
            for (int i = 0; i < room.Clients.Count; i++)
                room.Clients[i].Events.RaiseClassRoomSessionChanged(room, a_Session, StateOperation.delete);
        }

        public void AddUserToSession(IClassRoom a_ClassRoom, ISession a_Session, IUser a_User)
        {
            if (((Session)a_Session).UserListInterface.Add(a_User))
                RaiseSessionUserChanged((ClassRoom)a_ClassRoom, a_Session, a_User, StateOperation.set);
        }

        public void RemoveUserFromSession(IClassRoom a_ClassRoom, ISession a_Session, IUser a_User)
        {
            if (((Session)a_Session).UserListInterface.Remove(a_User))
                RaiseSessionUserChanged((ClassRoom)a_ClassRoom, a_Session, a_User, StateOperation.delete);
        }

        private void RaiseSessionUserChanged(ClassRoom a_ClassRoom, ISession a_Session, IUser a_User, StateOperation a_Op)
        {
            for (int i = 0; i < a_ClassRoom.Clients.Count; i++)
                a_ClassRoom.Clients[i].Events.RaiseSessionUserChanged(a_ClassRoom, a_Session, a_User, a_Op);
        }

        /// <summary>
        /// Every other client whose user is in the session gets the object.
        /// </summary>
        public void SendObject(IClassRoom a_ClassRoom, ISession a_Session, object a_Object)
        {
            ClassRoom room = (ClassRoom)a_ClassRoom;
            UserList users = ((Session)a_Session).UserListInterface;
            for (int i = 0; i < room.Clients.Count; i++)
            {
                IUser user = null;
                room.Clients[i].WhoAmI(ref user);
                if (user != m_Me && users.Contains(user))
                    room.Clients[i].CommonOperationsInterface.Events.RaiseSessionObjectReceived(m_Me, room, a_Session, a_Object);
            }
        }

        #endregion

        #region state

        public void SetState(IClassRoom a_ClassRoom, ISession a_Session, PropertyBag a_Bag)
        {
            ClassRoom room = (ClassRoom)a_ClassRoom;
            List<StateEntry> entries = a_Bag.Store(((Session)a_Session).StateListInterface, m_Me);
            for (int k = 0; k < entries.Count; k++)
                for (int i = 0; i < room.Clients.Count; i++)
                    room.Clients[i].Events.RaiseSessionPropertyChanged(room, a_Session, a_Bag.Key(k), entries[k]);
        }

        public void SetState(IClassRoom a_ClassRoom, IUser a_User, PropertyBag a_Bag)
        {
            ClassRoom room = (ClassRoom)a_ClassRoom;
            List<StateEntry> entries = a_Bag.Store(a_User.StateListInterface, m_Me);
            for (int k = 0; k < entries.Count; k++)
                for (int i = 0; i < room.Clients.Count; i++)
                    room.Clients[i].Events.RaiseUserPropertyChanged(room, a_User, a_Bag.Key(k), entries[k]);
        }

        #endregion
    }

    /// <summary>
    /// Plain stand-in for the audio device: the properties are kept on the user, nothing is played.
    /// </summary>
    public class AudioOperations
    {
        private IUser m_Me;

        internal AudioOperations(IUser a_Me)
        {
            m_Me = a_Me;
        }

        public void SetProperties(IClassRoom a_ClassRoom, IUser a_User, ISession a_Session, PropertyBag a_Bag, UtilPropertySetType a_Type)
        {
            a_Bag.Store(a_User.StateListInterface, m_Me);
        }
    }
}
