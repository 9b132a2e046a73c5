/*
 * Declares ConferencePrefix, a string constant, in an otherwise empty class.
 */
namespace RoundTableLogic
{
    public class Constants
    {
        public const string ConferencePrefix = "CONFERENCE_";

        public Constants()
        {
        }
    }
}
