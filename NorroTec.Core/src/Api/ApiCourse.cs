/*
 * Wraps the server's course endpoints for a mobile client. Each public method builds a
 * string-to-string parameter dictionary, sends it with a ticket through the inherited Execute
 * under the "Course" controller, and turns the JSON text it gets back into model objects or
 * primitives. An empty reply, and in several methods the literal text null, gives an empty list,
 * null or false instead of an exception. Optional parameters are added only when
 * ValidateFunctionality reports the matching feature, so one call can send different keys from one
 * run to another. The offlineAccess flag set in the constructor is instance state that several
 * methods clear before calling Execute, and the enrollment list reads a local SQLite table to
 * choose a download icon.
 */
using System;
using System.Collections.Generic;
using System.Json;
using System.Linq;
using NorroTec.Core.Base;
using NorroTec.Core.Enum;
using NorroTec.Core.Model;
using SQLite;
using static NorroTec.Core.Base.Functionality;
using static NorroTec.Core.Base.Utility;

namespace NorroTec.Core.Api
{
    /// <summary>
    /// One instance holds the controller name, the server and the offlineAccess flag for all of its
    /// calls. No method here sets offlineAccess back to true, so once any method clears it, every
    /// later call on the same instance also runs with it false.
    /// </summary>
    public class ApiCourse : CallServer
    {

        /// <summary>
        /// Sets the fields that the inherited Execute reads on every call. offlineAccess starts
        /// true and is changed only by the methods that clear it.
        /// </summary>
        public ApiCourse(Model.Server server)
        {
            controller = "Course";
            this.server = server;
            offlineAccess = true;
        }

        /// <summary>
        /// Sends no parameters and returns one trimmed string per element of the reply array, so an
        /// element " X " is returned as "X". An empty reply yields an empty list, never null.
        /// </summary>
        public List<string> GetListCourseType(string ticket)
        {
            var list = new List<string>();
            var response = this.Execute("GetListCourseType", null, ticket);
            if (!string.IsNullOrEmpty(response))
            {
                // The reply is parsed once, and each element is read through ValString with an
                // empty-string fallback before trimming.
                var jsonValue = JsonValue.Parse(response);
                foreach (JsonValue item in jsonValue)
                {
                    list.Add(ValString(item, string.Empty).Trim());
                }
            }
            return list;
        }

        /// <summary>
        /// The dictionary always holds the courseId key, and a null courseId is sent as that key
        /// with a null value rather than left out.
        /// </summary>
        public bool IsCourseMobile(string ticket, int? courseId)
        {
            var dict = new Dictionary<string, string>();
            dict.Add("courseId", courseId?.ToString());

            var response = this.Execute("IsCourseMobile", dict.Count == 0 ? null : dict, ticket);

            // The whole reply text goes to ValBool with false as the fallback. An empty reply
            // returns false without calling it.
            return (!string.IsNullOrEmpty(response)) ? ValBool(response, false) : false;
        }

        /// <summary>
        /// Builds one Course for each element of the reply, with its class enrollments, then
        /// decides for each course whether a download is offered and which icon to show.
        /// courseType, statusType, pageIndex, pageCount and textSearch reach the server only when
        /// the infinite-list feature is enabled; otherwise they are ignored. A local GetEnrollState
        /// lookup runs for each course that passes the server's download flag and has a last
        /// enrollment with an id.
        /// </summary>
        public List<Course> GetListAllEnrollments(string ticket, int? courseId, int? enrollmentId, string courseType, string statusType, int pageIndex, int pageCount, string textSearch = null, bool withoutCatalog = false, int categoryId = 0, int subCategoryId = 0)
        {
            var list = new List<Course>();
            var dict = new Dictionary<string, string>();
            
            // Both ids are always sent, with a null value when absent, so every request here
            // carries at least these two keys.
            dict.Add("courseId", courseId?.ToString());
            dict.Add("enrollmentId", enrollmentId?.ToString());

            // With only this feature enabled, the request carries seven keys: the two ids plus the
            // five added here.
            if (ValidateFunctionality(TypeFunctionality.InfinityListCourse))
            {
                dict.Add("courseType", courseType);
                dict.Add("statusType", statusType);
                dict.Add("pageIndex", pageIndex.ToString());
                dict.Add("pageCount", pageCount.ToString());
                // The search text is upper-cased before it is sent, so "math" becomes "MATH". Null
                // or empty text is sent as an empty string rather than null.
                dict.Add("textSearch", string.IsNullOrEmpty(textSearch) ? string.Empty : textSearch.ToUpper());
            }

            // The flag is sent through bool.ToString, so the server receives "True" or "False"
            // with a capital first letter.
            if (ValidateFunctionality(TypeFunctionality.WithoutCatalog))
            {
                dict.Add("withoutCatalog", withoutCatalog.ToString());
            }

            // A zero category or subcategory is sent as "0". Zero values are not dropped from the
            // request.
            if (ValidateFunctionality(TypeFunctionality.FilterCourseCategoryAndSubCategory))
            {
                dict.Add("categoryId", categoryId.ToString());
                dict.Add("subCategoryId", subCategoryId.ToString());
            }

            // A non-empty reply is parsed and walked element by element, so the returned list
            // keeps the server's order.
            var response = this.Execute("GetListAllEnrollments", dict.Count == 0 ? null : dict, ticket);
            if (!string.IsNullOrEmpty(response))
            {
                var jsonValue = JsonValue.Parse(response);
                foreach (JsonValue item in jsonValue)
                {
                    // Most keys are camelCase, but CanDownload and PublishedBaseDir are looked up
                    // with a leading capital. The key text must match the reply exactly for these
                    // values to be read.
                    Course course = new Course()
                    {
                        CourseID = ValJson<int>(item, "courseID", 0),
                        Description = ValJson<string>(item, "description", string.Empty),
                        CourseShortName = ValJson<string>(item, "courseShortName", string.Empty),
                        CourseType = ValJson<string>(item, "courseType", string.Empty),
                        CourseTypeDescription = ValJson<string>(item, "courseTypeDescription", string.Empty),
                        OrderCourseType = ValJson<int>(item, "orderCourseType", 0),
                        SubCategoryID = ValJson<int>(item, "subCategoryID", 0),
                        SubCategoryDescription = ValJson<string>(item, "subCategoryDescription", string.Empty),
                        CourseIconUrl = ValJson(item, "courseIconUrl", ""),
                        CourseBannerUrl = ValJson(item, "courseBannerUrl", ""),
                        CanDownload = ValJson(item, "CanDownload", false),
                        PublishedBaseDir = ValJson(item, "PublishedBaseDir", ""),
                        Execute = ValJson<bool>(item, "execute", false)
                    };

                    // The nested array is read only when the key exists and its value is not JSON
                    // null; otherwise ListEnrollClass keeps whatever the Course constructor gives
                    // it. The nested value is turned back into text and parsed again, so it can be
                    // walked like the top-level reply.
                    if (item.ContainsKey("listEnrollClass") && item["listEnrollClass"] != null)
                    {
                        course.ListEnrollClass = new List<EnrollClass>();

                        var listEnrollClass = JsonValue.Parse(item["listEnrollClass"].ToString());
                        foreach (JsonValue itemClass in listEnrollClass)
                        {
                            course.ListEnrollClass.Add(new EnrollClass()
                            {
                                ClassID = ValJson<int>(itemClass, "classID", 0),
                                ClassDescription = ValJson<string>(itemClass, "classDescription", string.Empty),
                                CourseAvaliabilityStatus = ValEnum<TypeCourseAvaliabilityStatus>(itemClass, "courseAvaliabilityStatus", typeof(TypeCourseAvaliabilityStatus), TypeCourseAvaliabilityStatus.None),
                                NotEnrollMessage = ValJson<string>(itemClass, "notEnrollMessage", string.Empty),
                                EnrollmentID = ValJson<int>(itemClass, "enrollmentID", 0),
                                EnrollmentStatusCode = ValJson<string>(itemClass, "enrollmentStatusCode", string.Empty),
                                EnrollmentStatusDescription = ValJson<string>(itemClass, "enrollmentStatusDescription", string.Empty),
                                EnrollmentStatusPriority = ValJson<int>(itemClass, "enrollmentStatusPriority", 0),
                                ProgressPercent = ValJson<double>(itemClass, "progressPercent", 0d),
                                ProfitPercent = ValJson<double>(itemClass, "profitPercent", 0d),
                                MinProgressPercent = ValJson<double>(itemClass, "minProgressPercent", 0d),
                                MinProfitPercent = ValJson<double>(itemClass, "minProfitPercent", 0d),
                                CreateDate = ValJson<DateTime>(itemClass, "createDate", DateTime.MinValue),
                                StartDate = ValJson<DateTime>(itemClass, "startDate", DateTime.MinValue),
                                ExpireDate = ValJson<DateTime>(itemClass, "expireDate", DateTime.MinValue),
                                FinalizationDate = ValJson<DateTime>(itemClass, "finalizationDate", DateTime.MinValue),
                                CancelDate = ValJson<DateTime>(itemClass, "cancelDate", DateTime.MinValue),
                                CanCourseStart = ValJson<bool>(itemClass, "canCourseStart", false),
                                CanCancel = ValJson<bool>(itemClass, "canCancel", false),
                                CanCourseTerminate = ValJson<bool>(itemClass, "canCourseTerminate", false),
                                CourseTerminatePendingsToVerbose = ValJson<string>(itemClass, "courseTerminatePendingsToVerbose", string.Empty),
                                WaitingApproval = ValJson<bool>(itemClass, "waitingApproval", false),
                                CanVisiblePosTest = ValJson<bool>(itemClass, "canVisiblePosTest", false),
                                CanRealizePosTest = ValJson<bool>(itemClass, "canRealizePosTest", false),
                                HasCertificate = ValJson<bool>(itemClass, "hasCertificate", false),
                                CertificateContentURL = ValJson<string>(itemClass, "certificateContentURL", string.Empty),
                                CertificateDownloadURL = ValJson<string>(itemClass, "certificateDownloadURL", string.Empty)
                            });
                        }
                    }

                    //Validação para saber se a opção download irá aparecer
                    if (course.CanDownload)
                    {

                        //Validação com a condição de EnrollmentStatusCode DO (Curso pendente para o aluno)
                        // e de EnrollmentStatusCode NS (Pendente de aprovação).
                        course.CanDownload = course.LastEnroll != null ? ((string.IsNullOrEmpty(course.LastEnroll.EnrollmentStatusCode) || course.LastEnroll.EnrollmentStatusCode == "DO" || course.LastEnroll.EnrollmentStatusCode == "NS") ? course.CanDownload : false) : course.CanDownload;
                        //Ícone de download ou de execução offline, conforme o estado salvo localmente da matrícula
                        course.DownloadIcon = course.LastEnroll != null ? (course.LastEnrollID.HasValue ? (GetEnrollState(new EnrollState() { EnrollID = course.LastEnrollID.Value }) == null ? "download.png" : "playoffline.png") : null) : "download.png";
                    }
                    else
                    {
                        // Courses that the server did not flag end here with CanDownload false and
                        // a null DownloadIcon. A null icon is also what a flagged course gets when
                        // its last enrollment has no id.
                        course.CanDownload = false;
                        course.DownloadIcon = null;
                    }

                    // Worked cases for a course the server flags as downloadable. With no
                    // LastEnroll, it stays downloadable with download.png. With a LastEnroll whose
                    // status code is empty, DO or NS, it stays downloadable; any other code turns
                    // CanDownload false. The icon is chosen afterwards, whatever that result was:
                    // a LastEnrollID with a saved EnrollState gives playoffline.png, one with no
                    // saved state gives download.png, and a missing LastEnrollID gives null.
                    list.Add(course);
                }
            }

            return list;
        }

        /// <summary>
        /// Looks up the locally saved state for the enrollment id carried by the argument. Only the
        /// argument's EnrollID is read, and the matching stored row, not the argument, is returned.
        /// The method returns null when the table is empty or holds no match.
        /// </summary>
        public EnrollState GetEnrollState(EnrollState response)
        {
            try
            {
                // Each call opens its own connection to a database file in the user's documents
                // folder. The using block closes that connection on every return path, including
                // the early returns inside the loop.
                using (var sqliteConnection = new SQLiteConnection($"{System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ValberioDB.db3")}"))
                {

                // CreateTable makes sure the table exists before it is queried, so the first
                // lookup on a new device does not fail on a missing table.
                sqliteConnection.CreateTable<EnrollState>();

                // An empty table returns null at once, without the scan below.
                if (sqliteConnection.Table<EnrollState>().Count() == 0)
                {
                    return null;
                }

                // Rows are read in turn and compared in memory. The first row with the same
                // EnrollID is returned, so if several rows share an id, the later ones are never
                // reached.
                foreach (var item in sqliteConnection.Table<EnrollState>())
                {
                    if (item.EnrollID == response.EnrollID)
                    {
                        return item;
                    }
                }
                return null;
                }
            }
            catch (Exception)
            {
                // On any exception the lookup returns null, the same as when nothing is saved
                // locally.
                return null;
            }
        }

        /// <summary>
        /// Fetches a single course with its class enrollments. Unlike the list method, courseId is
        /// required, and CanDownload, PublishedBaseDir and DownloadIcon are neither read nor
        /// computed, so they keep the defaults of a new Course.
        /// </summary>
        public Course GetCourseAllEnrollments(string ticket, int courseId, int? enrollmentId = null, bool withoutCatalog = false)
        {
            Course response = null;
            var dict = new Dictionary<string, string>();
            dict.Add("courseId", courseId.ToString());
            // A null enrollmentId is still sent as a key, with a null value.
            dict.Add("enrollmentId", enrollmentId?.ToString());

            if (ValidateFunctionality(TypeFunctionality.WithoutCatalog))
            {
                dict.Add("withoutCatalog", withoutCatalog.ToString());
            }
            var responseJson = this.Execute("GetCourseAllEnrollments", dict, ticket);

            // Both an empty reply and the literal JSON text null return a null Course, so callers
            // must check for null before use.
            if (!string.IsNullOrEmpty(responseJson) && !responseJson.Equals("null"))
            {
                var item = JsonValue.Parse(responseJson);

                response = new Course()
                {
                    CourseID = ValJson<int>(item, "courseID", 0),
                    Description = ValJson<string>(item, "description", string.Empty),
                    CourseShortName = ValJson<string>(item, "courseShortName", string.Empty),
                    CourseType = ValJson<string>(item, "courseType", string.Empty),
                    CourseTypeDescription = ValJson<string>(item, "courseTypeDescription", string.Empty),
                    OrderCourseType = ValJson<int>(item, "orderCourseType", 0),
                    SubCategoryID = ValJson<int>(item, "subCategoryID", 0),
                    SubCategoryDescription = ValJson<string>(item, "subCategoryDescription", string.Empty),
                    CourseIconUrl = ValJson(item, "courseIconUrl", ""),
                    CourseBannerUrl = ValJson(item, "courseBannerUrl", ""),
                    Execute = ValJson<bool>(item, "execute", false)
                };

                // The nested parsing works as in the list method: the key must exist and hold
                // something other than JSON null for ListEnrollClass to be set.
                if (item.ContainsKey("listEnrollClass") && item["listEnrollClass"] != null)
                {
                    response.ListEnrollClass = new List<EnrollClass>();
                    var listEnrollClass = JsonValue.Parse(item["listEnrollClass"].ToString());
                    foreach (JsonValue itemClass in listEnrollClass)
                    {
                        response.ListEnrollClass.Add(new EnrollClass()
                        {
                            ClassID = ValJson<int>(itemClass, "classID", 0),
                            ClassDescription = ValJson<string>(itemClass, "classDescription", string.Empty),
                            CourseAvaliabilityStatus = ValEnum<TypeCourseAvaliabilityStatus>(itemClass, "courseAvaliabilityStatus", typeof(TypeCourseAvaliabilityStatus), TypeCourseAvaliabilityStatus.None),
                            NotEnrollMessage = ValJson<string>(itemClass, "notEnrollMessage", string.Empty),
                            EnrollmentID = ValJson<int>(itemClass, "enrollmentID", 0),
                            EnrollmentStatusCode = ValJson<string>(itemClass, "enrollmentStatusCode", string.Empty),
                            EnrollmentStatusDescription = ValJson<string>(itemClass, "enrollmentStatusDescription", string.Empty),
                            EnrollmentStatusPriority = ValJson<int>(itemClass, "enrollmentStatusPriority", 0),
                            ProgressPercent = ValJson<double>(itemClass, "progressPercent", 0d),
                            ProfitPercent = ValJson<double>(itemClass, "profitPercent", 0d),
                            MinProgressPercent = ValJson<double>(itemClass, "minProgressPercent", 0d),
                            MinProfitPercent = ValJson<double>(itemClass, "minProfitPercent", 0d),
                            CreateDate = ValJson<DateTime>(itemClass, "createDate", DateTime.MinValue),
                            StartDate = ValJson<DateTime>(itemClass, "startDate", DateTime.MinValue),
                            ExpireDate = ValJson<DateTime>(itemClass, "expireDate", DateTime.MinValue),
                            FinalizationDate = ValJson<DateTime>(itemClass, "finalizationDate", DateTime.MinValue),
                            CancelDate = ValJson<DateTime>(itemClass, "cancelDate", DateTime.MinValue),
                            CanCourseStart = ValJson<bool>(itemClass, "canCourseStart", false),
                            CanCancel = ValJson<bool>(itemClass, "canCancel", false),
                            CanCourseTerminate = ValJson<bool>(itemClass, "canCourseTerminate", false),
                            CourseTerminatePendingsToVerbose = ValJson<string>(itemClass, "courseTerminatePendingsToVerbose", string.Empty),
                            WaitingApproval = ValJson<bool>(itemClass, "waitingApproval", false),
                            CanVisiblePosTest = ValJson<bool>(itemClass, "canVisiblePosTest", false),
                            CanRealizePosTest = ValJson<bool>(itemClass, "canRealizePosTest", false),
                            HasCertificate = ValJson<bool>(itemClass, "hasCertificate", false),
                            CertificateContentURL = ValJson<string>(itemClass, "certificateContentURL", string.Empty),
                            CertificateDownloadURL = ValJson<string>(itemClass, "certificateDownloadURL", string.Empty)
                        });
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Each element of the reply is one past or present class enrollment, with the same fields
        /// as the nested entries above. An empty reply gives an empty list.
        /// </summary>
        public List<EnrollClass> GetListClassEnrollmentHistory(string ticket, int courseId)
        {
            var list = new List<EnrollClass>();
            var dict = new Dictionary<string, string>();
            dict.Add("courseId", courseId.ToString());

            var response = this.Execute("GetListClassEnrollmentHistory", dict, ticket);
            if (!string.IsNullOrEmpty(response))
            {
                var jsonValue = JsonValue.Parse(response);
                foreach (JsonValue item in jsonValue)
                {
                    list.Add(new EnrollClass()
                    {
                        ClassID = ValJson<int>(item, "classID", 0),
                        ClassDescription = ValJson<string>(item, "classDescription", string.Empty),
                        CourseAvaliabilityStatus = ValEnum<TypeCourseAvaliabilityStatus>(item, "courseAvaliabilityStatus", typeof(TypeCourseAvaliabilityStatus), TypeCourseAvaliabilityStatus.None),
                        NotEnrollMessage = ValJson<string>(item, "notEnrollMessage", string.Empty),
                        EnrollmentID = ValJson<int>(item, "enrollmentID", 0),
                        EnrollmentStatusCode = ValJson<string>(item, "enrollmentStatusCode", string.Empty),
                        EnrollmentStatusDescription = ValJson<string>(item, "enrollmentStatusDescription", string.Empty),
                        EnrollmentStatusPriority = ValJson<int>(item, "enrollmentStatusPriority", 0),
                        ProgressPercent = ValJson<double>(item, "progressPercent", 0d),
                        ProfitPercent = ValJson<double>(item, "profitPercent", 0d),
                        MinProgressPercent = ValJson<double>(item, "minProgressPercent", 0d),
                        MinProfitPercent = ValJson<double>(item, "minProfitPercent", 0d),
                        CreateDate = ValJson<DateTime>(item, "createDate", DateTime.MinValue),
                        StartDate = ValJson<DateTime>(item, "startDate", DateTime.MinValue),
                        ExpireDate = ValJson<DateTime>(item, "expireDate", DateTime.MinValue),
                        FinalizationDate = ValJson<DateTime>(item, "finalizationDate", DateTime.MinValue),
                        CancelDate = ValJson<DateTime>(item, "cancelDate", DateTime.MinValue),
                        CanCourseStart = ValJson<bool>(item, "canCourseStart", false),
                        CanCancel = ValJson<bool>(item, "canCancel", false),
                        CanCourseTerminate = ValJson<bool>(item, "canCourseTerminate", false),
                        CourseTerminatePendingsToVerbose = ValJson<string>(item, "courseTerminatePendingsToVerbose", string.Empty),
                        WaitingApproval = ValJson<bool>(item, "waitingApproval", false),
                        CanVisiblePosTest = ValJson<bool>(item, "canVisiblePosTest", false),
                        CanRealizePosTest = ValJson<bool>(item, "canRealizePosTest", false),
                        HasCertificate = ValJson<bool>(item, "hasCertificate", false),
                        CertificateContentURL = ValJson<string>(item, "certificateContentURL", string.Empty),
                        CertificateDownloadURL = ValJson<string>(item, "certificateDownloadURL", string.Empty)
                    });
                }
            }
            return list;
        }

        /// <summary>
        /// Required falls back to true when the key is absent, unlike the other flags here, which
        /// fall back to false. StatusCode falls back to CourseTestToDo, so a sparse element reads
        /// as a required assessment still to be taken.
        /// </summary>
        public List<EnrollAssessment> GetListEnrollmentAssessment(string ticket, int enrollmentID)
        {
            var list = new List<EnrollAssessment>();
            var dict = new Dictionary<string, string>();
            dict.Add("enrollmentID", enrollmentID.ToString());
            var response = this.Execute("GetListEnrollmentAssessment", dict, ticket);
            if (!string.IsNullOrEmpty(response))
            {
                var jsonValue = JsonValue.Parse(response);
                foreach (JsonValue item in jsonValue)
                {
                    list.Add(new EnrollAssessment()
                    {
                        AssessmentID = ValJson<string>(item, "assessmentID", string.Empty),
                        Description = ValJson<string>(item, "description", string.Empty),
                        AssessmentType = ValJson<string>(item, "assessmentType", string.Empty),
                        Required = ValJson<bool>(item, "required", true),
                        PassingScore = ValJson<double>(item, "passingScore", 0d),
                        Score = ValJson<double>(item, "score", 0d),
                        LastTryNumber = ValJson<int>(item, "lastTryNumber", 0),
                        MaxTryNumber = ValJson<int>(item, "maxTryNumber", 0),
                        StatusCode = ValEnum<TypeEnrollmentAssessmentStatus>(item, "statusCode", typeof(TypeEnrollmentAssessmentStatus), TypeEnrollmentAssessmentStatus.CourseTestToDo),
                        StatusName = ValJson<string>(item, "statusName", string.Empty),
                        IsCurrentAssessment = ValJson<bool>(item, "isCurrentAssessment", false),
                        CurrentAssessment = ValJson<string>(item, "currentAssessment", string.Empty),
                        EnrollmentGuid = ValJson<string>(item, "enrollmentGuid", string.Empty),
                    });
                }
            }
            return list;
        }

        /// <summary>
        /// Returns the reply text with every double quote removed, or null when the reply is empty.
        /// </summary>
        public string GetEnrollmentAssessmentTestContainer(string ticket, string assessmentID, int enrollmentID, string enrollmentGuid, int classID)
        {
            var dict = new Dictionary<string, string>();
            dict.Add("assessmentID", assessmentID);
            dict.Add("enrollmentID", enrollmentID.ToString());
            dict.Add("enrollmentGuid", enrollmentGuid);
            dict.Add("classID", classID.ToString());
            var response = this.Execute("GetEnrollmentAssessmentTestContainer", dict, ticket);
            if (!string.IsNullOrEmpty(response))
            {
                // Parsing first means a reply that is not valid JSON throws here instead of being
                // returned. For a JSON string reply, ToString gives the quoted text and the
                // Replace strips the quotes, so a quoted abc becomes abc. Any quotes inside the
                // value are removed as well.
                var jsonValue = JsonValue.Parse(response);
                return jsonValue.ToString().Replace("\"", "");
            }
            return null;
        }

        /// <summary>
        /// Returns null for an empty reply or the text null. Otherwise it returns an EnrollUrl
        /// whose ErrorMessage carries any error the server reported.
        /// </summary>
        public EnrollUrl GetEnrollUrl(string ticket, int enrollmentID)
        {
            EnrollUrl response = null;
            var dict = new Dictionary<string, string>();
            dict.Add("enrollmentID", enrollmentID.ToString());
            var responseJson = this.Execute("GetEnrollUrl", dict, ticket);
            if (!string.IsNullOrEmpty(responseJson) && !responseJson.Equals("null"))
            {
                var item = JsonValue.Parse(responseJson);
                response = new EnrollUrl()
                {
                    Url = ValJson<string>(item, "url", string.Empty),
                    Params = ValJson<string>(item, "params", string.Empty),
                    ErrorMessage = ValJson<string>(item, "errorMessage", string.Empty)
                };
            }
            return response;
        }

        /// <summary>
        /// Only an empty reply yields null here; unlike GetEnrollUrl, this method does not check
        /// for the literal text null.
        /// </summary>
        public EnrollAddress GetEnrollAddress(string ticket, int enrollmentID)
        {
            EnrollAddress response = null;
            var dict = new Dictionary<string, string>();
            dict.Add("enrollmentID", enrollmentID.ToString());
            var responseJson = this.Execute("GetEnrollAddress", dict, ticket);
            if (!string.IsNullOrEmpty(responseJson))
            {
                var item = JsonValue.Parse(responseJson);
                response = new EnrollAddress()
                {
                    Locale = ValJson<string>(item, "locale", string.Empty),
                    Address1 = ValJson<string>(item, "address1", string.Empty),
                    Address2 = ValJson<string>(item, "address2", string.Empty),
                    Address3 = ValJson<string>(item, "address3", string.Empty),
                    City = ValJson<string>(item, "city", string.Empty),
                    State = ValJson<string>(item, "state", string.Empty),
                    ZipCode = ValJson<string>(item, "zipCode", string.Empty),
                    Notes = ValJson<string>(item, "notes", string.Empty),
                    TimeZone = ValJson<string>(item, "timeZone", string.Empty),
                    ErrorMessage = ValJson<string>(item, "errorMessage", string.Empty)
                };
            }
            return response;
        }

        /// <summary>
        /// Maps the same address fields as GetEnrollAddress, but the address is chosen by a meeting
        /// id instead of an enrollment id.
        /// </summary>
        public EnrollAddress GetEnrollAddressByMeetingID(string ticket, int meetingID)
        {
            EnrollAddress response = null;
            var dict = new Dictionary<string, string>();
            dict.Add("meetingID", meetingID.ToString());
            var responseJson = this.Execute("GetEnrollAddressByMeetingID", dict, ticket);
            if (!string.IsNullOrEmpty(responseJson))
            {
                var item = JsonValue.Parse(responseJson);
                response = new EnrollAddress()
                {
                    Locale = ValJson<string>(item, "locale", string.Empty),
                    Address1 = ValJson<string>(item, "address1", string.Empty),
                    Address2 = ValJson<string>(item, "address2", string.Empty),
                    Address3 = ValJson<string>(item, "address3", string.Empty),
                    City = ValJson<string>(item, "city", string.Empty),
                    State = ValJson<string>(item, "state", string.Empty),
                    ZipCode = ValJson<string>(item, "zipCode", string.Empty),
                    Notes = ValJson<string>(item, "notes", string.Empty),
                    TimeZone = ValJson<string>(item, "timeZone", string.Empty),
                    ErrorMessage = ValJson<string>(item, "errorMessage", string.Empty)
                };
            }
            return response;
        }

        /// <summary>
        /// Builds the enrollment summary in three steps: the optional address, the top-level
        /// fields, then the meeting list. Each meeting carries its own optional address.
        /// </summary>
        public EnrollInfo GetEnrollInfo(string ticket, int enrollmentID)
        {
            EnrollInfo response = null;
            var dict = new Dictionary<string, string>();
            dict.Add("enrollmentID", enrollmentID.ToString());
            var responseJson = this.Execute("GetEnrollInfo", dict, ticket);
            if (!string.IsNullOrEmpty(responseJson))
            {
                var item = JsonValue.Parse(responseJson);
                EnrollAddress address = null;
                // A null address value leaves Address null on the result. No ContainsKey check
                // comes before the indexer here, unlike the nested reads in the course methods.
                if (item["address"] != null)
                {
                    var addressValue = JsonValue.Parse(item["address"].ToString());
                    address = new EnrollAddress()
                    {
                        Locale = ValJson<string>(addressValue, "locale", string.Empty),
                        Address1 = ValJson<string>(addressValue, "address1", string.Empty),
                        Address2 = ValJson<string>(addressValue, "address2", string.Empty),
                        Address3 = ValJson<string>(addressValue, "address3", string.Empty),
                        City = ValJson<string>(addressValue, "city", string.Empty),
                        State = ValJson<string>(addressValue, "state", string.Empty),
                        ZipCode = ValJson<string>(addressValue, "zipCode", string.Empty),
                        Notes = ValJson<string>(addressValue, "notes", string.Empty),
                        TimeZone = ValJson<string>(addressValue, "timeZone", string.Empty),
                        ErrorMessage = ValJson<string>(addressValue, "errorMessage", string.Empty)
                    };
                }
                // Each date falls back to DateTime.MinValue when its key is absent, so a missing
                // date can be told apart from a real one.
                response = new EnrollInfo()
                {
                    ClassDescription = ValJson<string>(item, "classDescription", string.Empty),
                    Status = ValJson<string>(item, "status", string.Empty),
                    CreateDate = ValJson<DateTime>(item, "createDate", DateTime.MinValue),
                    StartDate = ValJson<DateTime>(item, "startDate", DateTime.MinValue),
                    ExpireDate = ValJson<DateTime>(item, "expireDate", DateTime.MinValue),
                    FinalizationDate = ValJson<DateTime>(item, "finalizationDate", DateTime.MinValue),
                    Address = address
                };
                // ListEnrollMeeting is created only when the meeting value is not null, so callers
                // can receive a null list rather than an empty one.
                if (item["listEnrollMeeting"] != null)
                {
                    response.ListEnrollMeeting = new List<EnrollMeeting>();
                    var listEnrollMeeting = JsonValue.Parse(item["listEnrollMeeting"].ToString());
                    foreach (JsonValue itemMeeting in listEnrollMeeting)
                    {
                        EnrollAddress addressMeeting = null;
                        if (itemMeeting["address"] != null)
                        {
                            var addressMeetingValue = JsonValue.Parse(itemMeeting["address"].ToString());
                            addressMeeting = new EnrollAddress()
                            {
                                Locale = ValJson<string>(addressMeetingValue, "locale", string.Empty),
                                Address1 = ValJson<string>(addressMeetingValue, "address1", string.Empty),
                                Address2 = ValJson<string>(addressMeetingValue, "address2", string.Empty),
                                Address3 = ValJson<string>(addressMeetingValue, "address3", string.Empty),
                                City = ValJson<string>(addressMeetingValue, "city", string.Empty),
                                State = ValJson<string>(addressMeetingValue, "state", string.Empty),
                                ZipCode = ValJson<string>(addressMeetingValue, "zipCode", string.Empty),
                                Notes = ValJson<string>(addressMeetingValue, "notes", string.Empty),
                                TimeZone = ValJson<string>(addressMeetingValue, "timeZone", string.Empty),
                                ErrorMessage = ValJson<string>(addressMeetingValue, "errorMessage", string.Empty)
                            };
                        }
                        // Meetings keep the order of the reply, and each one gets the address
                        // built just above it, or null.
                        response.ListEnrollMeeting.Add(new EnrollMeeting()
                        {
                            MeetingID = ValJson<int>(itemMeeting, "meetingID", 0),
                            Subject = ValJson<string>(itemMeeting, "subject", string.Empty),
                            Description = ValJson<string>(itemMeeting, "description", string.Empty),
                            LocalStartDate = ValJson<DateTime>(itemMeeting, "localStartDate", DateTime.MinValue),
                            LocalEndDate = ValJson<DateTime>(itemMeeting, "localEndDate", DateTime.MinValue),
                            TimeZonePhysicalDateMeetingDescription = ValJson<string>(itemMeeting, "timeZonePhysicalDateMeetingDescription", string.Empty),
                            Instructors = ValJson<string>(itemMeeting, "instructors", string.Empty),
                            Notes = ValJson<string>(itemMeeting, "notes", string.Empty),
                            TimeZoneDescription = ValJson<string>(itemMeeting, "timeZoneDescription", string.Empty),
                            Address = addressMeeting
                        });
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// Each catalog entry is one course placed in a category and a subcategory. The reply is
        /// mapped element by element, with 0 or an empty string as fallbacks.
        /// </summary>
        public List<Model.Catalog> GetListCatalogs(string ticket)
        {
            var list = new List<Model.Catalog>();
            var response = this.Execute("GetListCatalogs", null, ticket);
            if (!string.IsNullOrEmpty(response))
            {
                var jsonValue = JsonValue.Parse(response);
                foreach (JsonValue item in jsonValue)
                {
                    list.Add(new Model.Catalog()
                    {
                        CatalogID = ValJson<int>(item, "catalogID", 0),
                        DomainID = ValJson<int>(item, "domainID", 0),
                        CategoryID = ValJson<int>(item, "categoryID", 0),
                        CategoryDescription = ValJson<string>(item, "categoryDescription", string.Empty),
                        SubCategoryID = ValJson<int>(item, "subCategoryID", 0),
                        SubCategoryDescription = ValJson<string>(item, "subCategoryDescription", string.Empty),
                        CourseID = ValJson<int>(item, "courseID", 0),
                        CourseType = ValJson<string>(item, "courseType", string.Empty),
                        CourseLongName = ValJson<string>(item, "courseLongName", string.Empty),
                        CourseShortName = ValJson<string>(item, "courseShortName", string.Empty),
                        CourseExternalCode = ValJson<string>(item, "courseExternalCode", string.Empty),
                        Version = ValJson<int>(item, "version", 0),
                        Objectives = ValJson<string>(item, "objectives", string.Empty)
                    });
                }
            }
            return list;
        }

        /// <summary>
        /// Lists the classes a course offers. As in GetListAllEnrollments, paging and search are
        /// sent only when their feature check passes, and withoutCatalog only when its own check
        /// passes.
        /// </summary>
        public List<Class> GetListClasses(string ticket, int courseID, int pageIndex, int pageCount, string textSearch, bool withoutCatalog)
        {
            var list = new List<Class>();
            var dict = new Dictionary<string, string>();
            dict.Add("courseID", courseID.ToString());

            if (ValidateFunctionality(TypeFunctionality.InfinityListCourseClass))
            {
                dict.Add("pageIndex", pageIndex.ToString());
                dict.Add("pageCount", pageCount.ToString());
                dict.Add("textSearch", string.IsNullOrEmpty(textSearch) ? string.Empty : textSearch.ToUpper());
            }

            if (ValidateFunctionality(TypeFunctionality.WithoutCatalog))
            {
                dict.Add("withoutCatalog", withoutCatalog.ToString());
            }
            var response = this.Execute("GetListClasses", dict, ticket);
            if (!string.IsNullOrEmpty(response))
            {
                var jsonValue = JsonValue.Parse(response);
                foreach (JsonValue item in jsonValue)
                {
                    // DaysToComplete falls back to int.MinValue rather than 0, so a missing value
                    // can be told apart from a limit of zero days. CanCourseStart is read as a
                    // string here, not as a bool as in EnrollClass.
                    Class itemClass = new Class()
                    {
                        ClassID = ValJson<int>(item, "classID", 0),
                        ExternalCode = ValJson<string>(item, "externalCode", string.Empty),
                        Description = ValJson<string>(item, "description", string.Empty),
                        FullDescription = ValJson<string>(item, "fullDescription", string.Empty),
                        DaysToComplete = ValJson<int>(item, "daysToComplete", int.MinValue),
                        CourseStartDate = ValJson<DateTime>(item, "courseStartDate", DateTime.MinValue),
                        CourseEndDate = ValJson<DateTime>(item, "courseEndDate", DateTime.MinValue),
                        CourseAvaliabilityStatus = ValEnum<TypeCourseAvaliabilityStatus>(item, "courseAvaliabilityStatus", typeof(TypeCourseAvaliabilityStatus), TypeCourseAvaliabilityStatus.None),
                        NotEnrollMessage = ValJson<string>(item, "notEnrollMessage", string.Empty),
                        EnrollmentID = ValJson<int>(item, "enrollmentID", 0),
                        EnrollmentStatusCode = ValJson<string>(item, "enrollmentStatusCode", string.Empty),
                        EnrollmentStatusDescription = ValJson<string>(item, "enrollmentStatusDescription", string.Empty),
                        ProgressPercent = ValJson<double>(item, "progressPercent", 0d),
                        CanCourseStart = ValJson<string>(item, "canCourseStart", string.Empty)
                    };
                    // Address stays unset when the key is missing or when its value is JSON null.
                    if (item.ContainsKey("address"))
                    {
                        if(item["address"] != null)
                        {
                            var address = JsonValue.Parse(item["address"].ToString());
                            ClassAddress classAddress = new ClassAddress()
                            {
                                Locale = ValJson<string>(address, "locale", string.Empty),
                                Address1 = ValJson<string>(address, "address1", string.Empty),
                                Address2 = ValJson<string>(address, "address2", string.Empty),
                                Address3 = ValJson<string>(address, "address3", string.Empty),
                                City = ValJson<string>(address, "city", string.Empty),
                                State = ValJson<string>(address, "state", string.Empty),
                                ZipCode = ValJson<string>(address, "zipCode", string.Empty),
                                Notes = ValJson<string>(address, "notes", string.Empty),
                                TimeZone = ValJson<string>(address, "timeZone", string.Empty),
                                ErrorMessage = ValJson<string>(address, "errorMessage", string.Empty)
                            };
                            itemClass.Address = classAddress;
                        }
                    }
                    list.Add(itemClass);
                }
            }
            return list;
        }

        /// <summary>
        /// offlineAccess is cleared before Execute so that it is already off when this request is
        /// sent. An empty reply returns null; otherwise IsError and ErrorMessage tell the caller
        /// whether the enrollment failed.
        /// </summary>
        public Enroll CreateEnrollStudent(string ticket, int classId)
        {
            //Método offlineAccess define se caso não tenha conexão o metodo é salvo para ser executado posteriormente.
            this.offlineAccess = false;
            Enroll response = null;
            var dict = new Dictionary<string, string>();
            dict.Add("classId", classId.ToString());
            var responseJson = this.Execute("CreateEnrollStudent", dict, ticket);
            if (!string.IsNullOrEmpty(responseJson))
            {
                var item = JsonValue.Parse(responseJson);
                response = new Enroll()
                {
                    EnrollID = ValJson<int>(item, "enrollID", 0),
                    IsError = ValJson<bool>(item, "isError", false),
                    ErrorMessage = ValJson<string>(item, "errorMessage", string.Empty)
                };
            }
            return response;
        }

        /// <summary>
        /// Returns an empty string, not null, when the reply is empty. Otherwise the reply has its
        /// double quotes removed and is then passed through StripTagsRegexCompiled before it is
        /// returned as the message.
        /// </summary>
        public string CreateApprovalRequest(string ticket, int classId)
        {
            //Método offlineAccess define se caso não tenha conexão o metódo é salvo para ser executado posteriormente.
            this.offlineAccess = false;

            var dict = new Dictionary<string, string>();
            dict.Add("classId", classId.ToString());
            var responseJson = this.Execute("CreateApprovalRequest", dict, ticket);
            if (!string.IsNullOrEmpty(responseJson))
            {
                return StripTagsRegexCompiled(responseJson.ToString().Replace("\"", ""));
            }
            return string.Empty;
        }

        /// <summary>
        /// Maps a success flag and a message. Success falls back to false when the key is absent,
        /// and an empty reply returns null rather than a failed Result.
        /// </summary>
        public Result TerminateCourse(string ticket, int enrollmentID)
        {
            //Método offlineAccess define se caso não tenha conexão o metódo é salvo para ser executado posteriormente.
            this.offlineAccess = false;
            Result response = null;
            var dict = new Dictionary<string, string>();
            dict.Add("enrollmentID", enrollmentID.ToString());
            var responseJson = this.Execute("TerminateCourse", dict, ticket);
            if (!string.IsNullOrEmpty(responseJson))
            {
                var item = JsonValue.Parse(responseJson);
                response = new Result()
                {
                    Success = ValJson<bool>(item, "success", false),
                    Message = ValJson<string>(item, "message", string.Empty)
                };
            }
            return response;
        }

        /// <summary>
        /// Calls the CancelEnrollment action with no parameters and reads the reply as a list of id
        /// and description pairs. CancelEnrollment below uses the same action name, but sends an
        /// enrollment id and a cancel code.
        /// </summary>
        public List<Item> GetListCancellationReasons(string ticket)
        {
            var list = new List<Item>();
            var response = this.Execute("CancelEnrollment", null, ticket);
            if (!string.IsNullOrEmpty(response))
            {
                var jsonValue = JsonValue.Parse(response);
                foreach (JsonValue item in jsonValue)
                {
                    list.Add(new Item()
                    {
                        Id = ValJson<int>(item, "id", 0),
                        Description = ValJson<string>(item, "description", string.Empty)
                    });
                }
            }
            return list;
        }

        /// <summary>
        /// A null cancelCode is sent as a key with a null value rather than left out.
        /// </summary>
        public Result CancelEnrollment(string ticket, int enrollmentID, int? cancelCode)
        {
            //Método offlineAccess define se caso não tenha conexão o metódo é salvo para ser executado posteriormente.
            this.offlineAccess = false;
            Result response = null;
            var dict = new Dictionary<string, string>();
            dict.Add("enrollmentID", enrollmentID.ToString());
            dict.Add("cancelCode", cancelCode?.ToString());
            var responseJson = this.Execute("CancelEnrollment", dict, ticket);
            if (!string.IsNullOrEmpty(responseJson))
            {
                var item = JsonValue.Parse(responseJson);
                response = new Result()
                {
                    Success = ValJson<bool>(item, "success", false),
                    Message = ValJson<string>(item, "message", string.Empty)
                };
            }
            return response;
        }

        /// <summary>
        /// The whole reply is handed to JSONSerializer to build the Result. An empty reply gives
        /// null.
        /// </summary>
        public Result SavePresence(string ticket, int classId, int meetingId)
        {
            //Método offlineAccess define se caso não tenha conexão o metódo é salvo para ser executado posteriormente.
            this.offlineAccess = false;

            Result response = null;
            var dict = new Dictionary<string, string>();
            dict.Add("classId", classId.ToString());
            dict.Add("meetingId", meetingId.ToString());
            var responseValue = this.Execute("SavePresence", dict, ticket);
            if (!string.IsNullOrEmpty(responseValue))
            {
                response = JSONSerializer<Result>.DeSerialize(responseValue);
            }
            return response;
        }

        /// <summary>
        /// The reply text is returned as its UTF-8 bytes, with no parsing.
        /// </summary>
        public byte[] GetScormFile(string ticket, int courseId)
        {
            var dict = new Dictionary<string, string>();
            dict.Add("courseId", courseId.ToString());
            var responseValue = this.Execute("GetScormFile", dict, ticket);
            return System.Text.Encoding.UTF8.GetBytes(responseValue);
        }

        /// <summary>
        /// The reply is discarded, so the caller gets no sign of success from this method. The keys
        /// jsonscormdata and EnrollmentID are sent with exactly this casing.
        /// </summary>
        public void UpdateScormOffline(string ticket, string scormdata, int EnrollmentID, string scoIdentifier)
        {
            var dict = new Dictionary<string, string>();
            dict.Add("jsonscormdata", scormdata);
            dict.Add("EnrollmentID", EnrollmentID.ToString());
            dict.Add("scoIdentifier", scoIdentifier);
            this.Execute("UpdateScormOffline", dict, ticket);
        }

        /// <summary>
        /// The method starts from a new State, so an empty reply returns an empty State rather than
        /// null.
        /// </summary>
        public State GetScormState(string ticket, int EnrollmentID, string scoIdentifier)
        {
            var response = new State();
            var dict = new Dictionary<string, string>();
            dict.Add("EnrollmentID", EnrollmentID.ToString());
            dict.Add("scoIdentifier", scoIdentifier);
            var responseValue = this.Execute("GetScormState", dict, ticket);
            if (!string.IsNullOrEmpty(responseValue))
            {
                // Deserializes twice: the reply is a JSON string whose content is itself JSON. The
                // first pass removes the outer quotes and escapes and yields the inner text, and
                // the second pass builds the State from that text.
                response = JSONSerializer<State>.DeSerialize(JSONSerializer<string>.DeSerialize(responseValue));
            }
            return response;
        }

        /// <summary>
        /// Empty text or the literal null gives false. Otherwise the parsed value's JSON text, such
        /// as true, is passed to ValBool with false as the fallback.
        /// </summary>
        public bool IsCourseFileDownloadsVisible(string ticket, int classId)
        {
            var dict = new Dictionary<string, string>() { { "classId", classId.ToString() } };
            var responseJson = this.Execute("IsCourseFileDownloadsVisible", dict, ticket);
            return !string.IsNullOrEmpty(responseJson) && responseJson != "null" ? ValBool(((object)JsonValue.Parse(responseJson)).ToString(), false) : false;
        }

        /// <summary>
        /// The whole reply is deserialized into the list. Empty or null text leaves the list empty,
        /// so the method never returns null.
        /// </summary>
        public List<CourseFileDownload> GetListCourseFileDownloads(string ticket, int classId, int enrollmentId)
        {
            //Método offlineAccess define se caso não tenha conexão o metodo é salvo para ser executado posteriormente.
            this.offlineAccess = false;
            var response = new List<CourseFileDownload>();
            var dict = new Dictionary<string, string>() { { "classId", classId.ToString() }, { "enrollmentId", enrollmentId.ToString() } };

            var responseJson = this.Execute("GetListCourseFileDownloads", dict, ticket);

            if (!string.IsNullOrEmpty(responseJson) && responseJson != "null")
            {
                response.AddRange(JSONSerializer<List<CourseFileDownload>>.DeSerialize(responseJson));
            }

            return response;
        }

        /// <summary>
        /// The action name is sent as getCoverInfo, with a lower-case first letter, and the key as
        /// courseID. Empty text or the literal null returns null.
        /// </summary>
        public CourseCoverInfo GetCourseCoverInfo(string ticket, int courseId)
        {
            //Método offlineAccess define se caso não tenha conexão o metodo é salvo para ser executado posteriormente.
            this.offlineAccess = false;
            var dict = new Dictionary<string, string>() { { "courseID", courseId.ToString() } };

            var response = this.Execute("getCoverInfo", dict, ticket);

            if (!string.IsNullOrEmpty(response) && response != "null")
            {
                return JSONSerializer<CourseCoverInfo>.DeSerialize(response);
            }

            return null;
        }

        /// <summary>
        /// Results are sorted by CategoryName with the default string comparer. A null name sorts
        /// first, and equal names keep the reply's order because OrderBy is stable.
        /// </summary>
        public List<CourseCategory> GetListCourseCategories(string ticket)
        {
            //Método offlineAccess define se caso não tenha conexão o metodo é salvo para ser executado posteriormente.
            this.offlineAccess = false;
            var response = new List<CourseCategory>();
            var responseJson = this.Execute("GetListCourseCategories", null, ticket);
            if (!string.IsNullOrEmpty(responseJson) && responseJson != "null")
            {
                response.AddRange(JSONSerializer<List<CourseCategory>>.DeSerialize(responseJson));
            }            
            return response.OrderBy(item => item.CategoryName).ToList();
        }

        /// <summary>
        /// Works the same way as the category list, but for one category id, and sorts by
        /// SubCategoryName. An empty reply gives an empty list.
        /// </summary>
        public List<CourseSubCategory> GetListCourseSubCategories(string ticket, int categoryId)
        {
            //Método offlineAccess define se caso não tenha conexão o metodo é salvo para ser executado posteriormente.
            this.offlineAccess = false;
            var response = new List<CourseSubCategory>();
            var dict = new Dictionary<string, string>() { { "categoryId", categoryId.ToString() } };

            var responseJson = this.Execute("GetListCourseSubCategories", dict, ticket);

            if (!string.IsNullOrEmpty(responseJson) && responseJson != "null")
            {
                response.AddRange(JSONSerializer<List<CourseSubCategory>>.DeSerialize(responseJson));
            }

            return response.OrderBy(item => item.SubCategoryName).ToList();

        }
    }
}
