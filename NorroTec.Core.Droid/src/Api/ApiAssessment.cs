/*
 * Client for the server's Assessment controller, with two calls about pending assessments: a
 * paged, text-filtered list and a count. Both pass the caller's ticket and a string parameter map
 * to the inherited Execute. They then turn the returned JSON into model values, falling back to an
 * empty list or zero when the body is null or empty.
 */
using System;
using System.Collections.Generic;
using System.Json;

using NorroTec.Core.Base;
using NorroTec.Core.Constants;
using NorroTec.Core.Enum;
using NorroTec.Core.Model;
using NorroTec.Core.Model.Response;

namespace NorroTec.Core.Api
{
    ///<summary>Control Ws Assessment</summary>
    public class ApiAssessment : CallServer
    {
        /// <summary>
        /// Constructor de la api
        /// </summary>
        /// <param name="server">Servidor a utilizar</param>
        public ApiAssessment(Server server)
        {
            // Inherited fields set here, before any method of this class runs.
            controller = "Assessment";
            this.server = server;
        }


        /// <summary>
        /// Web service para obtener la lista de Assessment pendientes
        /// </summary>
        public List<Assessment> GetListAssessmentPending(string ticket, int pageIndex, int pageCount, string textSearch)
        {

            var result = new List<Assessment>();
            // All values travel as strings. textSearch is upper-cased, so "abc" is sent as "ABC",
            // and a null search becomes an empty string rather than being left out.
            var parameters = new Dictionary<string, string>
            {
                {"pageIndex", pageIndex.ToString()},
                {"pageCount", pageCount.ToString()},
                {"textSearch", string.IsNullOrEmpty(textSearch)?string.Empty: textSearch.ToUpper() }
            };

            // The action name is passed as a literal here, unlike the nameof calls in ApiTrack.
            var json = Execute("GetListAssessmentPending", parameters, ticket);
            if (!string.IsNullOrEmpty(json))
            {
                // The body is parsed and enumerated, building one Assessment per element. Each
                // field is read by its camelCase key, with a value of the field's type (0, empty
                // string, DateTime.MinValue) passed alongside.
                foreach (var item in JsonValue.Parse(json))
                {
                    var assessment = new Assessment
                    {
                        RowNum = Utility.ValJson(item, "rowNum", 0),
                        CourseID = Utility.ValJson(item, "courseID", 0),
                        CourseShortName = Utility.ValJson(item, "courseShortName", string.Empty),
                        AssessmentID = Utility.ValJson(item, "assessmentID", string.Empty),
                        AssessmentEfficacyID = Utility.ValJson(item, "assessmentEfficacyID", 0),
                        ClassID = Utility.ValJson(item, "classID", 0),
                        ClassDescription = Utility.ValJson(item, "classDescription", string.Empty),
                        EnrollmentID = Utility.ValJson(item, "enrollmentID", 0),
                        EnrollmentGuid = Utility.ValJson(item, "enrollmentGuid", string.Empty),
                        UserID = Utility.ValJson(item, "userID", 0),
                        UserName = Utility.ValJson(item, "userName", string.Empty),
                        CourseType = Utility.ValJson(item, "courseType", string.Empty),
                        AssessmentType = Utility.ValJson(item, "assessmentType", string.Empty),
                        ExpirationDate = Utility.ValJson(item, "expirationDate", DateTime.MinValue),
                        CourseIconUrl = Utility.ValJson(item, "courseIconUrl", string.Empty),
                        TestContainerUrl = Utility.ValJson(item, "testContainerUrl", string.Empty)
                    };
                    result.Add(assessment);
                }
            }
            return result;
        }

        public int GetCountAssessmentPending(string ticket)
        {
            var result = 0;

            var json = Execute("GetCountAssessmentPending", null, ticket);
            if (!string.IsNullOrEmpty(json))
            {
                // The parsed value's ToString text is handed to ValInt, so a body of 7 yields 7.
                // An empty body leaves the result at zero.
                result = Utility.ValInt(JsonValue.Parse(json).ToString());
            }

            return result;
        }

    }
}
