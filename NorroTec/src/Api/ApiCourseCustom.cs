/*
 * Fetches the user's courses with their enrollments from the "CourseCustom" controller and turns
 * the JSON reply into Course objects, each carrying a list of EnrollClass entries. Filter
 * parameters are added only when Functionality.ValidateFunctionality reports their functionality
 * as enabled, so a filter for a disabled functionality never reaches the server. After parsing
 * each course, the method narrows the server's CanDownload flag by the status code of the course's
 * last enrollment. It then picks a download icon, asking GetEnrollState whether an enrollment
 * state is stored for that enrollment.
 */
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Enum;
using NorroTec.Core.Model;
using System;
using System.Collections.Generic;
using System.Json;

namespace NorroTec.Api
{
    public class ApiCourseCustom : ApiCourse
    {
        /// <summary>
        /// Execute calls made through this instance target the CourseCustom controller.
        /// </summary>
        public ApiCourseCustom(Server server) : base(server)
        {
            this.controller = "CourseCustom";
        }

        /// <summary>
        /// The new modifier hides ApiCourse's method, so a caller holding the object through an
        /// ApiCourse reference runs the base version instead of this one.
        /// </summary>
        new public List<Course> GetListAllEnrollments(string ticket, int? courseId, int? enrollmentId, string courseType, string statusType, int pageIndex, int pageCount, string textSearch, bool withoutCatalog, int categoryId, int subCategoryId, string paramTag)
        {
            List<Course> listCourse = new List<Course>();

            var param = new Dictionary<string, string>();
            // Both IDs are always sent, with a null value when the caller passes none.
            param.Add("courseId", !courseId.HasValue ? null : courseId.ToString());
            param.Add("enrollmentId", !enrollmentId.HasValue ? null : enrollmentId.ToString());

            if (Functionality.ValidateFunctionality(TypeFunctionality.SelectFromCatalog))
            {
                param.Add("courseType", courseType);
                param.Add("statusType", statusType);
                param.Add("pageIndex", pageIndex.ToString());
                param.Add("pageCount", pageCount.ToString());
                // A null or empty search is sent as an empty string, and any other text is
                // upper-cased first.
                param.Add("textSearch", string.IsNullOrEmpty(textSearch) ? string.Empty : textSearch.ToUpper());
            }

            if (Functionality.ValidateFunctionality(TypeFunctionality.ConsultCatalogWithinMyCourses))
                param.Add("withoutCatalog", withoutCatalog.ToString());

            if (Functionality.ValidateFunctionality(TypeFunctionality.CourseCategory))
            {
                param.Add("categoryId", categoryId.ToString());
                param.Add("subCategoryId", subCategoryId.ToString());
            }


            // paramTag is added regardless of which functionalities are enabled.
            param.Add("paramTag", paramTag);

            var result = base.Execute("GetListAllEnrollments", param.Count == 0 ? null : param, ticket);

            // An empty reply skips parsing and yields an empty list.
            if (!string.IsNullOrEmpty(result))
            {
                // The reply is read as a JSON array, and each element becomes one Course.
                foreach (JsonValue item in JsonValue.Parse(result))
                {
                    var course = new Course
                    {
                        CourseID = Utility.ValJson<int>(item, "courseID"),
                        Description = Utility.ValJson<string>(item, "description"),
                        CourseShortName = Utility.ValJson<string>(item, "courseShortName"),
                        CourseType = Utility.ValJson<string>(item, "courseType"),
                        CourseTypeDescription = Utility.ValJson<string>(item, "courseTypeDescription"),
                        OrderCourseType = Utility.ValJson<int>(item, "orderCourseType"),
                        
                        SubCategoryID = Utility.ValJson<int>(item, "subCategoryID"),
                        SubCategoryDescription = Utility.ValJson<string>(item, "subCategoryDescription"),

                        CourseIconUrl = Utility.ValJson<string>(item, "courseIconUrl"),
                        CourseBannerUrl = Utility.ValJson<string>(item, "courseBannerUrl"),
                        CanDownload = Utility.ValJson<bool>(item, "CanDownload"),
                        PublishedBaseDir = Utility.ValJson<string>(item, "PublishedBaseDir"),
                        Execute = Utility.ValJson<bool>(item, "execute")
                    };

                    // The enrollment list is built only when the key exists and is not null;
                    // otherwise ListEnrollClass is left unassigned here.
                    if (item.ContainsKey("listEnrollClass") && item["listEnrollClass"] != null)
                    {
                        course.ListEnrollClass = new List<EnrollClass>();

                        // The nested value is turned back into text and parsed again as its own
                        // array.
                        foreach (JsonValue enrollItem in JsonValue.Parse(item["listEnrollClass"].ToString()))
                        {
                            course.ListEnrollClass.Add(new EnrollClass
                            {
                                ClassID = Utility.ValJson<int>(enrollItem, "classID"),
                                ClassDescription = Utility.ValJson<string>(enrollItem, "classDescription"),

                                CourseAvaliabilityStatus = Utility.ValEnum<TypeCourseAvaliabilityStatus>(enrollItem, "courseAvaliabilityStatus", typeof(TypeCourseAvaliabilityStatus), TypeCourseAvaliabilityStatus.Unknown),
                                NotEnrollMessage = Utility.ValJson<string>(enrollItem, "notEnrollMessage"),

                                EnrollmentID = Utility.ValJson<int>(enrollItem, "enrollmentID"),
                                EnrollmentStatusCode = Utility.ValJson<string>(enrollItem, "enrollmentStatusCode"),
                                EnrollmentStatusDescription = Utility.ValJson<string>(enrollItem, "enrollmentStatusDescription"),
                                EnrollmentStatusPriority = Utility.ValJson<int>(enrollItem, "enrollmentStatusPriority"),

                                ProgressPercent = Utility.ValJson<double>(enrollItem, "progressPercent"),
                                ProfitPercent = Utility.ValJson<double>(enrollItem, "profitPercent"),

                                MinProgressPercent = Utility.ValJson<double>(enrollItem, "minProgressPercent"),
                                MinProfitPercent = Utility.ValJson<double>(enrollItem, "minProfitPercent"),

                                CreateDate = Utility.ValJson<DateTime>(enrollItem, "createDate"),
                                StartDate = Utility.ValJson<DateTime>(enrollItem, "startDate"),
                                ExpireDate = Utility.ValJson<DateTime>(enrollItem, "expireDate"),
                                FinalizationDate = Utility.ValJson<DateTime>(enrollItem, "finalizationDate"),
                                CancelDate = Utility.ValJson<DateTime>(enrollItem, "cancelDate"),

                                CanCourseStart = Utility.ValJson<bool>(enrollItem, "canCourseStart"),
                                CanCancel = Utility.ValJson<bool>(enrollItem, "canCancel"),

                                CanCourseTerminate = Utility.ValJson<bool>(enrollItem, "canCourseTerminate"),
                                CourseTerminatePendingsToVerbose = Utility.ValJson<string>(enrollItem, "courseTerminatePendingsToVerbose"),
                                WaitingApproval = Utility.ValJson<bool>(enrollItem, "waitingApproval"),

                                CanVisiblePosTest = Utility.ValJson<bool>(enrollItem, "canVisiblePosTest"),
                                CanRealizePosTest = Utility.ValJson<bool>(enrollItem, "canRealizePosTest"),

                                HasCertificate = Utility.ValJson<bool>(enrollItem, "hasCertificate"),

                                CertificateContentURL = Utility.ValJson<string>(enrollItem, "certificateContentURL"),
                                CertificateDownloadURL = Utility.ValJson<string>(enrollItem, "certificateDownloadURL")

                               
                            });
                        }
                    }

                    if (course.CanDownload)
                    {
                        // With a last enrollment, download stays allowed only when its status code
                        // is empty, "DO" or "NS"; any other code clears it. With no last
                        // enrollment the flag is kept, so a status of "DO" leaves true, while "XX"
                        // gives false.
                        course.CanDownload &= course.LastEnroll != null ? string.IsNullOrEmpty(course.LastEnroll.EnrollmentStatusCode) || course.LastEnroll.EnrollmentStatusCode == "DO" || course.LastEnroll.EnrollmentStatusCode == "NS" ? course.CanDownload : false : course.CanDownload;

                        course.DownloadIcon = course.LastEnroll != null ? ((course.LastEnrollID.HasValue ? GetEnrollState(new EnrollState { EnrollID = course.LastEnrollID.Value }) != null ? "playoffline.png" : "download.png" : null)) : "download.png";

                    }
                    else
                    {
                        // When the server reports no download, the icon is cleared as well.
                        course.CanDownload = false;
                        course.DownloadIcon = null;
                    }

                    listCourse.Add(course);
                }
            }

            // The result is never null, only empty when the reply holds no courses.
            return listCourse;
        }
    }
}
