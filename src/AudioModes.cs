/*
 * Three audio states a participant can be in; new participants start Silent.
 */
namespace RoundTableLogic
{
    public enum AudioModes { Silent, Speaking, AskingForFloor }
}
