/*
 * Serializable chat packet made of a Type tag plus Message and Enable payload fields.
 */
using System;


namespace RoundTableLogic
{
    [Serializable]
    public enum ChatPacketType { Message, Enable, Clear }
    [Serializable]
    public struct ChatPacket
    {
        public ChatPacketType Type;

        public string Message;
        public bool Enable;
    }

}
