/*
 * Checks, with xUnit, how one in-memory classroom carries a conference from the teacher's hosting
 * RoundTable to the RoundTables of Anna and Ben. Each test acts on the host's Conference or on a
 * joiner's RoundTable, then reads the other clients' copies through Seen. Some tests also write
 * state straight through a StateManager, to feed the logic raw packets or property changes. xUnit
 * builds a new instance for each fact, so every test starts from an empty classroom with the three
 * clients registered.
 */
using System;
using System.Collections.Generic;
using RoundTableLogic;
using STM;
using STM.Enums;
using STM.Objects;
using Xunit;

namespace RoundTableLogic.Tests
{
    /// <summary>
    /// A teacher client hosts; the students Anna and Ben each run a joining client on the same classroom.
    /// </summary>
    public class RoundTableTests
    {
        /// <summary>
        /// Key of the user property the tests read as the muted flag. It is true after a floor
        /// request and false once the user is the active speaker.
        /// </summary>
        private static readonly string Muted = StringTable.au(61451069);

        private readonly ClassRoom m_Room = new ClassRoom();
        private readonly User m_Teacher = new User("teacher", UserType.Master);
        private readonly User m_Anna = new User("anna", UserType.Student);
        private readonly User m_Ben = new User("ben", UserType.Student);
        private readonly StateManager m_TeacherStm, m_AnnaStm, m_BenStm;
        private readonly RoundTable m_Host, m_AnnaClient, m_BenClient;

        /// <summary>
        /// The StateManagers register with the classroom in this order, so each change is delivered
        /// to the teacher, then Anna, then Ben.
        /// </summary>
        public RoundTableTests()
        {
            m_TeacherStm = new StateManager(m_Room, m_Teacher);
            m_AnnaStm = new StateManager(m_Room, m_Anna);
            m_BenStm = new StateManager(m_Room, m_Ben);
            m_Host = new RoundTable(m_TeacherStm, true);
            m_AnnaClient = new RoundTable(m_AnnaStm);
            m_BenClient = new RoundTable(m_BenStm);
        }

        /// <summary>
        /// Participants are added before the conference joins the host's list, and the first test
        /// shows they are published with it: the session's user list already counts them.
        /// </summary>
        private Conference Host(params User[] a_Users)
        {
            Conference c = new Conference(m_Room, "maths");
            foreach (User u in a_Users) c.Participants.Add(new Participant(u));
            m_Host.Conferences.Add(c);
            return c;
        }

        /// <summary>
        /// Reads the client's first conference, so it throws when the client holds none. It gives
        /// null for a user who is not a participant there, as the leave test relies on.
        /// </summary>
        private static Participant Seen(RoundTable a_Client, User a_User)
        {
            return a_Client.Conferences[0].Participants.Get(a_User);
        }

        [Fact]
        public void HostPublishesConferenceAndParticipants()
        {
            Conference c = Host(m_Teacher, m_Anna);

            // The conference name is stored as session state under a key from the string table.
            Assert.Equal("maths", ((IStateListOwner)c.Session).StateListInterface.GetProperty(StringTable.au(61450839)));
            Assert.Equal(2, ((IUserListOwner)c.Session).UserListInterface.Count);
            Assert.Equal(1, m_AnnaClient.Conferences.Count);
            Assert.Equal("maths", m_AnnaClient.Conferences[0].Name);
            // The roles come from Anna's copy, so they crossed the classroom: the teacher is
            // Master and Anna is Participant.
            Assert.Equal(Roles.Master, Seen(m_AnnaClient, m_Teacher).Role);
            Assert.Equal(Roles.Participant, Seen(m_AnnaClient, m_Anna).Role);
        }

        [Fact]
        public void JoinerSeesConferenceAndLaterParticipant()
        {
            List<Conference> conferences = new List<Conference>();
            // Subscribing before Host catches the publication. By the time the event fires, the
            // copy already holds both participants.
            m_AnnaClient.Conferences.OnConferenceChanged += (s, e) => { if (e.Added) conferences.Add(e.Conference); };
            Conference c = Host(m_Teacher, m_Anna);
            Assert.Equal(2, Assert.Single(conferences).Participants.Count);

            List<Participant> joined = new List<Participant>();
            conferences[0].OnParticipantChanged += (s, e) => { if (e.Added) joined.Add(e.Participant); };
            // Ben is added after publication, and the change still reaches Anna's copy as one
            // added event. Ben's own copy grows from 2 to 3.
            c.Participants.Add(new Participant(m_Ben));

            Assert.Same(m_Ben, Assert.Single(joined).User);
            Assert.Equal(3, m_BenClient.Conferences[0].Participants.Count);
        }

        [Fact]
        public void HostOwnParticipantIsMasterWhateverItsUserType()
        {
            // A separate classroom lets the hosting user be a Student, which shows that Master
            // comes from being the host's own participant, not from UserType.
            ClassRoom room = new ClassRoom();
            User host = new User("tutor", UserType.Student);
            RoundTable hostClient = new RoundTable(new StateManager(room, host), true);
            RoundTable other = new RoundTable(new StateManager(room, m_Anna));
            Conference c = new Conference(room, "maths");
            c.Participants.Add(new Participant(host));
            hostClient.Conferences.Add(c);

            Assert.Equal(Roles.Master, c.Participants[0].Role);
            Assert.Equal(Roles.Master, Seen(other, host).Role);
        }

        [Fact]
        public void LeaveAndEndReachTheOthers()
        {
            Conference c = Host(m_Teacher, m_Anna, m_Ben);
            Participant ben = c.Participants.Get(m_Ben), bensCopy = Seen(m_AnnaClient, m_Ben);
            int hostEvents = 0, annaEvents = 0;
            c.OnParticipantAudioModeChanged += (s, e) => hostEvents++;
            m_AnnaClient.Conferences[0].OnParticipantAudioModeChanged += (s, e) => annaEvents++;
            // Removing Ben drops him from Anna's copy, leaving 2 of 3.
            c.Participants.Remove(ben);
            Assert.Null(Seen(m_AnnaClient, m_Ben));
            Assert.Equal(2, m_AnnaClient.Conferences[0].Participants.Count);
            // Changing the stale copy raises nothing on Anna's conference, since it is no longer
            // in that list.
            bensCopy.AudioMode = AudioModes.Speaking;
            Assert.Equal(0, annaEvents);
            // The same Participant object is added back, and its next audio change raises exactly
            // one host event, so re-adding attaches it again.
            c.Participants.Add(ben);
            ben.AudioMode = AudioModes.Speaking;
            Assert.Equal(1, hostEvents);

            // Removing the conference from the host empties Anna's list.
            m_Host.Conferences.Remove(c);
            Assert.Equal(0, m_AnnaClient.Conferences.Count);
        }

        [Fact]
        public void ChatMessageReachesTheOthersAndTheSender()
        {
            Conference c = Host(m_Teacher, m_Anna);
            List<ChatItem> received = new List<ChatItem>();
            m_AnnaClient.Conferences[0].OnChatMessageReceived += (s, e) => received.Add(e.ChatItem);

            c.SendMessage("hello");

            ChatItem item = Assert.Single(received);
            Assert.Equal("hello", item.Message);
            Assert.Same(m_Teacher, item.Participant.User);
            Assert.Equal(1, m_AnnaClient.Conferences[0].ChatItems.Count);
            // The stub's SendObject skips the sending client, so the host's own line at index 0
            // does not come back through it.
            Assert.Equal("hello", c.ChatItems[0].Message);
        }

        [Fact]
        public void ChatPacketsAreCheckedBeforeUse()
        {
            // A conference not yet added to a RoundTable refuses to send.
            Assert.Throws<InvalidOperationException>(() => new Conference(m_Room, "art").SendMessage("early"));

            Conference c = Host(m_Teacher, m_Anna);
            // Ben's client holds the conference but Ben is not a participant, so his line is
            // dropped by the teacher and by Anna.
            m_BenClient.Conferences[0].SendMessage("not a participant");
            // A raw string is not a ChatPacket, so it is ignored everywhere.
            m_TeacherStm.CommonOperationsInterface.SendObject(m_Room, c.Session, "no packet");
            Assert.Equal(0, m_AnnaClient.Conferences[0].ChatItems.Count);
            Assert.Equal(0, c.ChatItems.Count);

            ChatPacket enable = new ChatPacket();
            enable.Type = ChatPacketType.Enable;
            enable.Enable = true;
            // A hand-built Enable packet sent through the state manager is honoured by Anna's
            // copy, just as the host's switch would be.
            m_TeacherStm.CommonOperationsInterface.SendObject(m_Room, c.Session, enable);
            Assert.True(m_AnnaClient.Conferences[0].ChatEnabled);
        }

        [Fact]
        public void HostChatSwitchReachesAllAndJoinerSwitchStaysLocal()
        {
            Conference c = Host(m_Teacher, m_Anna, m_Ben);
            List<bool> seen = new List<bool>();
            m_AnnaClient.Conferences[0].OnChatEnabledChanged += (s, e) => seen.Add(e.Enabled);

            c.ChatEnabled = true;
            // One change raises exactly one event on Anna's copy.
            Assert.Equal(new[] { true }, seen);
            Assert.True(m_BenClient.Conferences[0].ChatEnabled);

            // A joiner's switch changes only its own copy: the host and Ben keep chat on.
            m_AnnaClient.Conferences[0].ChatEnabled = false;
            Assert.True(c.ChatEnabled);
            Assert.True(m_BenClient.Conferences[0].ChatEnabled);
        }

        [Fact]
        public void RoleChangeReachesTheOthersAndDemotionSilences()
        {
            Conference c = Host(m_Teacher, m_Anna, m_Ben);
            List<Roles> roles = new List<Roles>();
            m_BenClient.Conferences[0].OnParticipantRoleChanged += (s, e) => roles.Add(e.Role);
            Participant anna = c.Participants.Get(m_Anna);

            // The role change raises exactly one event on Ben's copy and updates his view of Anna.
            anna.Role = Roles.Chairman;
            Assert.Equal(Roles.Chairman, Seen(m_BenClient, m_Anna).Role);
            Assert.Equal(new[] { Roles.Chairman }, roles);

            anna.AudioMode = AudioModes.Speaking;
            Assert.Equal(AudioModes.Speaking, Seen(m_BenClient, m_Anna).AudioMode);
            // Unlike the chat switch, Anna's own client can change her role, and the change
            // reaches the host. Demotion to Participant also resets her audio to Silent on every
            // copy.
            Seen(m_AnnaClient, m_Anna).Role = Roles.Participant;
            Assert.Equal(Roles.Participant, anna.Role);
            Assert.Equal(AudioModes.Silent, anna.AudioMode);
            Assert.Equal(AudioModes.Silent, Seen(m_BenClient, m_Anna).AudioMode);
        }

        [Fact]
        public void FloorRequestReachesTheOthersMuted()
        {
            Conference c = Host(m_Teacher, m_Anna);
            List<AudioModes> modes = new List<AudioModes>();
            c.OnParticipantAudioModeChanged += (s, e) => modes.Add(e.AudioMode);

            // Asking for the floor changes the host's copy of Anna and sets her muted flag to
            // true.
            m_AnnaClient.AskForFloor();
            Assert.Equal(AudioModes.AskingForFloor, c.Participants.Get(m_Anna).AudioMode);
            Assert.Equal(true, m_Anna.StateListInterface.GetProperty(Muted));

            m_AnnaClient.CancelAskForFloor();
            // The host sees the two changes in order: asking, then back to Silent.
            Assert.Equal(new[] { AudioModes.AskingForFloor, AudioModes.Silent }, modes);
        }

        [Fact]
        public void CancelAskForFloorLeavesOneNotAskingAlone()
        {
            Conference c = Host(m_Teacher, m_Anna);
            // Passing false only makes Anna speak. Cancelling a floor request that was never made
            // leaves her Speaking.
            c.SetActiveSpeaker(c.Participants.Get(m_Anna), false);
            m_AnnaClient.CancelAskForFloor();
            Assert.Equal(AudioModes.Speaking, c.Participants.Get(m_Anna).AudioMode);
        }

        [Fact]
        public void ActiveSpeakerSpeaksUnmutedEverywhere()
        {
            Conference c = Host(m_Teacher, m_Anna, m_Ben);
            m_AnnaClient.AskForFloor();

            // The active speaker speaks on every copy and is unmuted, after her floor request set
            // the flag to true.
            c.SetActiveSpeaker(c.Participants.Get(m_Anna), true);

            Assert.Equal(AudioModes.Speaking, Seen(m_AnnaClient, m_Anna).AudioMode);
            Assert.Equal(AudioModes.Speaking, Seen(m_BenClient, m_Anna).AudioMode);
            Assert.Equal(false, m_Anna.StateListInterface.GetProperty(Muted));
        }

        [Fact]
        public void SilenceTheRestSparesChairmenAndFloorRequests()
        {
            User cara = new User("cara", UserType.Student);
            // Four participants: Ben speaking, Cara asking for the floor, the teacher (Master)
            // speaking, and Anna about to become the speaker.
            Conference c = Host(m_Teacher, m_Ben, m_Anna, cara);
            Participant anna = c.Participants.Get(m_Anna), ben = c.Participants.Get(m_Ben), caraParticipant = c.Participants.Get(cara);
            Participant teacher = c.Participants.Get(m_Teacher);
            ben.AudioMode = AudioModes.Speaking;
            caraParticipant.AudioMode = AudioModes.AskingForFloor;
            teacher.AudioMode = AudioModes.Speaking;

            // With false, no one else is silenced.
            c.SetActiveSpeaker(anna, false);
            Assert.Equal(AudioModes.Speaking, ben.AudioMode);

            // With true, Ben is silenced on the host and on Anna's copy. Cara's floor request and
            // the teacher's speech are left alone.
            c.SetActiveSpeaker(anna, true);
            Assert.Equal(AudioModes.Silent, ben.AudioMode);
            Assert.Equal(AudioModes.Silent, Seen(m_AnnaClient, m_Ben).AudioMode);
            Assert.Equal(AudioModes.AskingForFloor, caraParticipant.AudioMode);
            Assert.Equal(AudioModes.Speaking, teacher.AudioMode);
        }

        /// <summary>
        /// The teacher's client writes a volume value into the user's state. The stub raises that
        /// key's user-property hook on every client in the classroom.
        /// </summary>
        private void SetVolume(User a_User)
        {
            PropertyBag bag = new PropertyBag();
            bag.Add("STM_VOLUME", 50);
            m_TeacherStm.CommonOperationsInterface.SetState(m_Room, a_User, bag);
        }

        [Fact]
        public void VolumeChangeOfOwnUserStartsASilentChairman()
        {
            User cara = new User("cara", UserType.Student);
            Conference c = Host(m_Teacher, m_Anna, cara);
            c.Participants.Get(m_Anna).Role = Roles.Chairman;
            c.Participants.Get(cara).Role = Roles.Chairman;
            // Cara has no client in this classroom, so no client owns her user. She stays Silent,
            // while Anna's own client starts Anna, a chairman, speaking.
            SetVolume(cara);
            SetVolume(m_Anna);
            Assert.Equal(AudioModes.Speaking, c.Participants.Get(m_Anna).AudioMode);
            Assert.Equal(AudioModes.Silent, c.Participants.Get(cara).AudioMode);
        }

        [Fact]
        public void VolumeChangeSendsASpeakersAudioAgain()
        {
            Conference c = Host(m_Teacher, m_Anna);
            c.SetActiveSpeaker(c.Participants.Get(m_Anna), false);
            PropertyBag muted = new PropertyBag();
            muted.Add(Muted, true);
            // Anna's client marks her muted straight through the audio operations, which in the
            // stub raises no event.
            m_AnnaStm.AudioOperationsInterface.SetProperties(m_Room, m_Anna, c.Session, muted, UtilPropertySetType.Normal);

            // A volume change for the active speaker clears the muted flag again.
            SetVolume(m_Anna);
            Assert.Equal(false, m_Anna.StateListInterface.GetProperty(Muted));
        }

        [Fact]
        public void ConferenceNeedsANameAndAClassroom()
        {
            // A conference made with only a name has no classroom. Adding it throws and leaves the
            // host's list empty, and reading its participants throws too.
            Conference nameOnly = new Conference("maths");
            Assert.Throws<InvalidOperationException>(() => m_Host.Conferences.Add(nameOnly));
            Assert.Equal(0, m_Host.Conferences.Count);
            Assert.Throws<InvalidOperationException>(() => nameOnly.Participants);
            // An empty name is refused even with a classroom.
            Assert.Throws<ArgumentNullException>(() => new Conference(m_Room, ""));
        }
    }
}
