/*
 * Drives the round-table logic end to end in one process. Two StateManagers share one ClassRoom.
 * Every action is made on the teacher's Conference or on Anna's RoundTable. Print reads only
 * Anna's RoundTable, so each printout shows what reached her through the classroom. Ben has no
 * client of his own and appears only as a participant.
 */
using System;

using RoundTableLogic;
using STM;
using STM.Enums;
using STM.Objects;

namespace RoundTableExample
{
    /// <summary>
    /// A teacher client hosts a conference with two students; Anna's client joins it. After each step
    /// the example prints what Anna's own RoundTable holds.
    /// </summary>
    public class Program
    {
        public static void Main(string[] a_Args)
        {
            ClassRoom room = new ClassRoom();
            User teacher = new User("Teacher", UserType.Master);
            User anna = new User("Anna", UserType.Student);
            User ben = new User("Ben", UserType.Student);
            RoundTable host = new RoundTable(new StateManager(room, teacher), true);
            // Both clients are made before the conference is added, since the classroom hands each
            // change only to the clients registered with it at that moment.
            RoundTable annaClient = new RoundTable(new StateManager(room, anna));

            Conference conference = new Conference(room, "Maths");
            conference.Participants.Add(new Participant(teacher));
            conference.Participants.Add(new Participant(anna));
            conference.Participants.Add(new Participant(ben));
            host.Conferences.Add(conference);
            Print("The teacher hosts a conference", annaClient);

            conference.ChatEnabled = true;
            conference.SendMessage("Welcome to the round table");
            Print("The teacher enables chat and sends a message", annaClient);

            // The floor request is made on Anna's own client rather than on the conference, and
            // the tests show the host's copy of her then asking for the floor.
            annaClient.AskForFloor();
            Print("Anna asks for the floor", annaClient);

            // Get finds the host's Participant for Anna. Passing true also silences the other
            // speaking students, sparing those asking for the floor.
            conference.SetActiveSpeaker(conference.Participants.Get(anna), true);
            Print("The teacher makes Anna the active speaker", annaClient);
        }

        private static void Print(string a_Step, RoundTable a_Client)
        {
            Console.WriteLine("== " + a_Step + "; Anna's client sees:");
            for (int i = 0; i < a_Client.Conferences.Count; i++)
            {
                Conference c = a_Client.Conferences[i];
                Console.WriteLine("Conference " + c.Name + ", chat " + (c.ChatEnabled ? "on" : "off"));
                // User prints through its ToString, which gives the name passed to its
                // constructor.
                for (int j = 0; j < c.Participants.Count; j++)
                    Console.WriteLine("  " + c.Participants[j].User + ": " + c.Participants[j].Role + ", " + c.Participants[j].AudioMode);
                for (int j = 0; j < c.ChatItems.Count; j++)
                    Console.WriteLine("  [chat] " + c.ChatItems[j].Participant.User + ": " + c.ChatItems[j].Message);
            }
        }
    }
}
