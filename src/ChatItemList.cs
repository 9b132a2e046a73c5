/*
 * Keeps one conference's chat lines in a list and raises OnChatMessageReceived as each line is
 * appended. The line is added first, so handlers already see it counted and indexed.
 */
using System;
using System.Collections.Generic;


namespace RoundTableLogic
{
    /// <summary>
    /// The chat history of one conference, oldest line first.
    /// </summary>
    public class ChatItemList
    {
        public event ChatMessageReceived OnChatMessageReceived;

        private List<ChatItem> m_Items;

        public ChatItemList()
        {
            m_Items = new List<ChatItem>();
        }

        public ChatItem this[int i]
        {
            get { return m_Items[i]; }
        }

        public void AddItem(ChatItem c)
        {
            m_Items.Add(c);
            // With no handler attached, the line is stored without notice.
            if (OnChatMessageReceived != null)
                OnChatMessageReceived(this, new ChatMessageEventArgs(c));
        }

        public int Count
        {
            get { return m_Items.Count; }
        }
    }
}
