// Stand-in for the state manager (STM) library, which can't be had here: only the enums that
// RoundTableLogic names.
namespace STM.Enums
{
    public enum UserType { Master, Student }
    public enum StateOperation { set, delete, enter }
    public enum SessionType { Writable }
    public enum UtilPropertySetType { Normal }
}
