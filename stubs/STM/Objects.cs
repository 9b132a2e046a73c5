// Stand-in for the state manager (STM) library, which can't be had here: the shared objects of one
// classroom, kept in memory in one process.
using System.Collections.Generic;

using STM.Enums;

namespace STM.Objects
{
    #region interfaces

    public interface IClassRoom
    {
    }

    public interface ISession
    {
        string SessionId { get; }
    }

    /// <summary>
    /// One stored value and the user whose client set it.
    /// </summary>
    public interface IStateList
    {
        IUser Creator { get; }
        object Value { get; }
    }

    public interface IStateListOwner
    {
        StateList StateListInterface { get; }
    }

    public interface IUserListOwner
    {
        UserList UserListInterface { get; }
    }

    public interface IUser : IStateListOwner
    {
        UserType Type { get; }
    }

    #endregion

    #region classes

    /// <summary>
    /// The place that all clients (StateManagers) of one classroom talk to, in the order they were made.
    /// </summary>
    public class ClassRoom : IClassRoom
    {
        private List<StateManager> m_Clients;
        private List<ISession> m_Sessions;

        public ClassRoom()
        {
            m_Clients = new List<StateManager>();
            m_Sessions = new List<ISession>();
        }

        internal List<StateManager> Clients
        {
            get { return m_Clients; }
        }

        internal List<ISession> Sessions
        {
            get { return m_Sessions; }
        }
    }

    public class User : IUser
    {
        private string m_Name;
        private UserType m_Type;
        private StateList m_StateList;

        public User(string a_Name, UserType a_Type)
        {
            m_Name = a_Name;
            m_Type = a_Type;
            m_StateList = new StateList();
        }

        public UserType Type
        {
            get { return m_Type; }
        }

        public StateList StateListInterface
        {
            get { return m_StateList; }
        }

        public override string ToString()
        {
            return m_Name;
        }
    }

    internal class Session : ISession, IUserListOwner, IStateListOwner
    {
        private string m_SessionId;
        private UserList m_Users;
        private StateList m_StateList;

        internal Session(string a_SessionId)
        {
            m_SessionId = a_SessionId;
            m_Users = new UserList();
            m_StateList = new StateList();
        }

        public string SessionId
        {
            get { return m_SessionId; }
        }

        public UserList UserListInterface
        {
            get { return m_Users; }
        }

        public StateList StateListInterface
        {
            get { return m_StateList; }
        }
    }

    internal class StateEntry : IStateList
    {
        private IUser m_Creator;
        private object m_Value;

        internal StateEntry(IUser a_Creator, object a_Value)
        {
            m_Creator = a_Creator;
            m_Value = a_Value;
        }

        public IUser Creator
        {
            get { return m_Creator; }
        }

        public object Value
        {
            get { return m_Value; }
        }
    }

    public class StateList
    {
        private Dictionary<string, StateEntry> m_Entries;

        internal StateList()
        {
            m_Entries = new Dictionary<string, StateEntry>();
        }

        /// <summary>
        /// The value stored under the key, null when unset.
        /// </summary>
        public object GetProperty(string a_Key)
        {
            StateEntry entry;
            return m_Entries.TryGetValue(a_Key, out entry) ? entry.Value : null;
        }

        internal StateEntry Set(string a_Key, object a_Value, IUser a_Creator)
        {
            StateEntry entry = new StateEntry(a_Creator, a_Value);
            m_Entries[a_Key] = entry;
            return entry;
        }
    }

    public class UserList
    {
        private List<IUser> m_Users;

        internal UserList()
        {
            m_Users = new List<IUser>();
        }

        public int Count
        {
            get { return m_Users.Count; }
        }

        public IUser GetUserInterface(int a_Index)
        {
            return m_Users[a_Index];
        }

        /// <summary>
        /// False when the user was there already.
        /// </summary>
        internal bool Add(IUser a_User)
        {
            if (m_Users.Contains(a_User)) return false;
            m_Users.Add(a_User);
            return true;
        }

        internal bool Remove(IUser a_User)
        {
            return m_Users.Remove(a_User);
        }

        internal bool Contains(IUser a_User)
        {
            return m_Users.Contains(a_User);
        }
    }

    #endregion
}
