// Stand-in for the state manager (STM) library, which can't be had here: the events one client
// gets, raised synchronously on the caller's thread.
using System.Collections.Generic;

using STM.Enums;
using STM.Objects;

namespace STM.Events
{
    public delegate void STMClassRoomSessionChanged(IClassRoom classRoom, ISession session, StateOperation op);
    public delegate void STMSessionUserChanged(IClassRoom classRoom, ISession session, IUser user, StateOperation op);
    public delegate void STMSessionObjectReceived(IUser user, IClassRoom classRoom, ISession session, object o);
    public delegate void STMSessionPropertyChanged(IClassRoom classRoom, ISession session, string key, IStateList sl, StateOperation op);
    public delegate void STMUserPropertyChanged(IClassRoom classRoom, IUser user, string key, IStateList sl, StateOperation op);

    public class StateManagerEvents
    {
        public event STMClassRoomSessionChanged eventClassRoomSessionChanged;
        public event STMSessionUserChanged eventSessionUserChanged;

        private Dictionary<string, STMSessionPropertyChanged> m_SessionHooks;
        private Dictionary<string, STMUserPropertyChanged> m_UserHooks;

        internal StateManagerEvents()
        {
            m_SessionHooks = new Dictionary<string, STMSessionPropertyChanged>();
            m_UserHooks = new Dictionary<string, STMUserPropertyChanged>();
        }

        #region property hooks

        public void HookProperty(string a_Key, STMSessionPropertyChanged a_Handler)
        {
            STMSessionPropertyChanged hooked;
            m_SessionHooks.TryGetValue(a_Key, out hooked);
            m_SessionHooks[a_Key] = hooked + a_Handler;
        }

        public void HookProperty(string a_Key, STMUserPropertyChanged a_Handler)
        {
            STMUserPropertyChanged hooked;
            m_UserHooks.TryGetValue(a_Key, out hooked);
            m_UserHooks[a_Key] = hooked + a_Handler;
        }

        #endregion

        #region raising

        internal void RaiseClassRoomSessionChanged(IClassRoom a_ClassRoom, ISession a_Session, StateOperation a_Op)
        {
            if (eventClassRoomSessionChanged != null) eventClassRoomSessionChanged(a_ClassRoom, a_Session, a_Op);
        }

        internal void RaiseSessionUserChanged(IClassRoom a_ClassRoom, ISession a_Session, IUser a_User, StateOperation a_Op)
        {
            if (eventSessionUserChanged != null) eventSessionUserChanged(a_ClassRoom, a_Session, a_User, a_Op);
        }

        internal void RaiseSessionPropertyChanged(IClassRoom a_ClassRoom, ISession a_Session, string a_Key, IStateList a_Entry)
        {
            STMSessionPropertyChanged hooked;
            if (m_SessionHooks.TryGetValue(a_Key, out hooked)) hooked(a_ClassRoom, a_Session, a_Key, a_Entry, StateOperation.set);
        }

        internal void RaiseUserPropertyChanged(IClassRoom a_ClassRoom, IUser a_User, string a_Key, IStateList a_Entry)
        {
            STMUserPropertyChanged hooked;
            if (m_UserHooks.TryGetValue(a_Key, out hooked)) hooked(a_ClassRoom, a_User, a_Key, a_Entry, StateOperation.set);
        }

        #endregion
    }

    public class CommonOperationsEvents
    {
        public event STMSessionObjectReceived eventSessionObjectReceived;

        internal void RaiseSessionObjectReceived(IUser a_Sender, IClassRoom a_ClassRoom, ISession a_Session, object a_Object)
        {
            if (eventSessionObjectReceived != null) eventSessionObjectReceived(a_Sender, a_ClassRoom, a_Session, a_Object);
        }
    }
}
