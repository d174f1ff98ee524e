/*
 * Calls the server's Assessment controller for the user's pending assessments and turns the JSON
 * replies into model objects. Both methods pass a method name, optional parameters and the
 * caller's ticket to the inherited Execute, then parse the returned text with System.Json. An
 * empty reply gives an empty list or zero rather than an error.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Model;
using System;
using System.Collections.Generic;
using System.Json;

namespace NorroTec.Core.Api
{
    public class ApiAssessment : CallServer
    {
        /// <summary>
        /// Stores the controller name and server in the inherited fields, so the methods below pass
        /// only a method name to Execute.
        /// </summary>
        public ApiAssessment(Model.Server server)
        {
            this.controller = "Assessment";
            this.server = server;
        }

        /// <summary>
        /// Get assessments list filtered with pagination
        /// </summary>
        /// <param name="ticket"></param>
        /// <returns></returns>
        public List<Assessment> GetListAssessmentPending(string ticket, int pageIndex, int pageCount, string textSearch)
        {
            var list = new List<Assessment>();

            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("pageIndex", pageIndex.ToString());
            parameters.Add("pageCount", pageCount.ToString());
            // Search text is sent in upper case, so "math" goes as "MATH". Null or empty is sent
            // as an empty string, so the textSearch key is always present.
            parameters.Add("textSearch", string.IsNullOrEmpty(textSearch) ? string.Empty : textSearch.ToUpper());

            var text = Execute("GetListAssessmentPending", parameters, ticket);

            if (!string.IsNullOrEmpty(text))
            {
                // The reply must be a JSON array, and each element becomes one Assessment. Invalid
                // JSON makes JsonValue.Parse throw, and this method does not catch it.
                foreach (JsonValue json in JsonValue.Parse(text))
                {
                    // Every field goes through Utility.ValJson, so a missing or unreadable field
                    // falls back to 0, an empty string or DateTime.MinValue instead of failing the
                    // whole list.
                    var assessment = new Assessment
                    {
                        RowNum = Utility.ValJson(json, "rowNum", 0),
                        CourseID = Utility.ValJson(json, "courseID", 0),
                        CourseShortName = Utility.ValJson(json, "courseShortName", string.Empty),
                        AssessmentID = Utility.ValJson(json, "assessmentID", string.Empty),
                        AssessmentEfficacyID = Utility.ValJson(json, "assessmentEfficacyID", 0),
                        ClassID = Utility.ValJson(json, "classID", 0),
                        ClassDescription = Utility.ValJson(json, "classDescription", string.Empty),
                        EnrollmentID = Utility.ValJson(json, "enrollmentID", 0),
                        EnrollmentGuid = Utility.ValJson(json, "enrollmentGuid", string.Empty),
                        UserID = Utility.ValJson(json, "userID", 0),
                        UserName = Utility.ValJson(json, "userName", string.Empty),
                        CourseType = Utility.ValJson(json, "courseType", string.Empty),
                        AssessmentType = Utility.ValJson(json, "assessmentType", string.Empty),
                        ExpirationDate = Utility.ValJson(json, "expirationDate", DateTime.MinValue),
                        CourseIconUrl = Utility.ValJson(json, "courseIconUrl", string.Empty),
                        TestContainerUrl = Utility.ValJson(json, "testContainerUrl", string.Empty)
                    };

                    list.Add(assessment);
                }
            }

            return list;
        }

        /// <summary>
        /// Get count of assessments
        /// </summary>
        /// <param name="ticket"></param>
        /// <returns></returns>
        public int GetCountAssessmentPending(string ticket)
        {
            var count = 0;

            var text = Execute("GetCountAssessmentPending", null, ticket);

            if (!string.IsNullOrEmpty(text))
            {
                // The reply is parsed and written back to text before ValInt reads it. A bare
                // number such as 12 gives 12, while a quoted "12" keeps its quotes and gives 0.
                count = Utility.ValInt(JsonValue.Parse(text).ToString(), 0);
            }

            return count;
        }
    }
}
