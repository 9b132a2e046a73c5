/*
 * Participant roles; users of type Master start as Master, all others as Participant.
 */
namespace RoundTableLogic
{
    public enum Roles { Master, Chairman, Participant }
}
