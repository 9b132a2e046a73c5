/*
 * Thin front end that builds a ConferenceOwner from a state manager and forwards the conference
 * list and floor requests to it.
 */
using STM;

namespace RoundTableLogic
{
    public class RoundTable
    {
        private ConferenceOwner m_ConferenceOwner;
        public RoundTable(IStateManager a_STM)
        {
            m_ConferenceOwner = new ConferenceOwner(a_STM);
        }
        /// <summary>
        /// Same as the single-argument constructor, but also passes the creator flag to
        /// ConferenceOwner.
        /// </summary>
        public RoundTable(IStateManager a_STM, bool a_Creator)
        {
            m_ConferenceOwner = new ConferenceOwner(a_STM, a_Creator);
        }

        public ConferenceList Conferences
        {
            get { return m_ConferenceOwner.Conferences; }
        }

        public void AskForFloor()
        {
            m_ConferenceOwner.AskForFloor();
        }
        public void CancelAskForFloor()
        {
            m_ConferenceOwner.CancelAskForFloor();
        }
    }
}
