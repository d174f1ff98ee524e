/*
 * Reads upcoming meetings and meeting counts from the "Meeting" controller. Each method sends the
 * ticket, and for the meeting lists also a days-ahead window, then deserializes the JSON reply
 * into a list. Every method returns a list, never null.
 */
using System.Collections.Generic;
using System.Json;
using NorroTec.Core.Base;
using NorroTec.Core.Model;

namespace NorroTec.Core.Api
{
    public class ApiMeeting : CallServer
    {
        public ApiMeeting(Server server)
        {
            controller = "Meeting";
            this.server = server;
            offlineAccess = false;
        }

        /// <summary>
        /// Lists the student's meetings within daysAhead days. The parameter is sent under the
        /// capitalized key "DaysAhead".
        /// </summary>
        public List<Meeting> GetStudentFutureMeetings(string ticket, int daysAhead)
        {
            List<Meeting> meetings = new List<Meeting>();
            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars.Add("DaysAhead", daysAhead.ToString());
            string ret = Execute("GetStudentFutureMeetings", pars, ticket);
            // An empty reply or the literal text "null" leaves the list empty. This avoids
            // deserializing "null" into a null list that AddRange would reject.
            if (!string.IsNullOrEmpty(ret) && ret != "null")
            {
                meetings.AddRange(JSONSerializer<List<Meeting>>.DeSerialize(ret));
            }

            return meetings;
        }

        /// <summary>
        /// Is the instructor-side twin of GetStudentFutureMeetings, using the same key and the same
        /// empty-reply handling.
        /// </summary>
        public List<Meeting> GetInstructorFutureMeetings(string ticket, int daysAhead)
        {
            List<Meeting> meetings = new List<Meeting>();
            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars.Add("DaysAhead", daysAhead.ToString());
            string ret = Execute("GetInstructorFutureMeetings", pars, ticket);
            if (!string.IsNullOrEmpty(ret) && ret != "null")
            {
                meetings.AddRange(JSONSerializer<List<Meeting>>.DeSerialize(ret));
            }

            return meetings;
        }

        /// <summary>
        /// Takes no parameters besides the ticket and returns the counts as deserialized, in server
        /// order.
        /// </summary>
        public List<MeetingCount> GetFutureMeetingsCount(string ticket)
        {
            List<MeetingCount> meetings = new List<MeetingCount>();
            string ret = Execute("GetFutureMeetingsCount", null, ticket);
            if (!string.IsNullOrEmpty(ret) && ret != "null")
            {
                meetings.AddRange(JSONSerializer<List<MeetingCount>>.DeSerialize(ret));
            }

            return meetings;
        }

    }
}
