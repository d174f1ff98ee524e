/*
 * Describes a course together with its enrollments in classes, and derives the status shown for it
 * from a single chosen enrollment, LastEnroll. LastEnroll is recomputed on every read, and the
 * status text, status color, priority, certificate flag and enrollment id all read it. A
 * functionality flag changes how that enrollment is picked. SetCourseIcon resolves CourseIconUrl
 * against the server address from DataServer, or falls back to a bundled image.
 */
using Newtonsoft.Json;
using NorroTec.Core.Base;
using NorroTec.Core.Data;
using NorroTec.Core.Enum;
using NorroTec.Core.Resource;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace NorroTec.Core.Model
{
    public class Course : ModelBase
    {
        public int CourseID { get; set; }
        public string Description { get; set; }
        public string CourseShortName { get; set; }
        public string CourseType { get; set; }
        public string CourseTypeDescription { get; set; }
        public int OrderCourseType { get; set; }
        public int SubCategoryID { get; set; }
        public string SubCategoryDescription { get; set; }
        public List<EnrollClass> ListEnrollClass { get; set; }
        public bool Execute { get; set; }
        string courseIconUrl;
        public string CourseIconUrl { get { return courseIconUrl; } set { courseIconUrl = value; } }
        public string CourseBannerUrl { get; set; }
        public bool CanDownload { get; set; }
        public string PublishedBaseDir { get; set; }
        public string DownloadIcon { get; set; }

        /// <summary>
        /// Null or empty lists give null. With SortByPublishDate on, the last list entry is taken
        /// and kept only if it has an enrollment id or awaits approval, otherwise null. With the
        /// flag off, the entry with the highest EnrollmentID wins, and it may still have id 0 when
        /// no class is enrolled; ties keep list order.
        /// </summary>
        public EnrollClass LastEnroll
        {
            get
            {
                if (this.ListEnrollClass == null || this.ListEnrollClass.Count() == 0) return null;
                if (Functionality.ValidateFunctionality(TypeFunctionality.SortByPublishDate))
                {
                    var ret = this.ListEnrollClass[this.ListEnrollClass.Count - 1];
                    return ret != null && (ret.EnrollmentID != 0 || ret.WaitingApproval) ? ret : null;
                }
                return this.ListEnrollClass.OrderByDescending(o => o.EnrollmentID).FirstOrDefault();

            }
        }
        /// <summary>
        /// Null both when there is no chosen enrollment and when it has id 0, so a class awaiting
        /// approval yields null.
        /// </summary>
        public int? LastEnrollID
        {
            get
            {
                return LastEnroll != null && LastEnroll.EnrollmentID != 0 ? LastEnroll.EnrollmentID : (int?)null;
            }
        }

        /// <summary>
        /// The inner test only fails when EnrollmentID is 0 and WaitingApproval is true, so: an
        /// enrolled entry shows its status text, an entry only awaiting approval shows
        /// WaitingApproval, and anything else shows Available.
        /// </summary>
        public string StatusDescription =>
            LastEnroll != null && (LastEnroll.EnrollmentID != 0 || LastEnroll.WaitingApproval)
                ? (LastEnroll.EnrollmentID != 0 || LastEnroll.WaitingApproval == false ? LastEnroll.EnrollmentStatusDescription : AppResource.WaitingApproval)
                : AppResource.Available;

        /// <summary>
        /// Follows the same three cases as StatusDescription, passing the status code, the
        /// WaitingApproval resource text or null to EnrollmentStatusColor.
        /// </summary>
        public Color StatusColor => NorroTec.Core.Base.Utility.EnrollmentStatusColor(LastEnroll != null && (LastEnroll.EnrollmentID != 0 || LastEnroll.WaitingApproval) ? (LastEnroll.EnrollmentID != 0 || LastEnroll.WaitingApproval == false ? LastEnroll.EnrollmentStatusCode : AppResource.WaitingApproval) : null);

        public ImageSource CourseIcon { get; set; }

        /// <summary>
        /// Courses with no chosen enrollment get priority 5.
        /// </summary>
        public int EnrollmentStatusPriority => LastEnroll != null ? LastEnroll.EnrollmentStatusPriority : 5;

        public bool HasCertificate => LastEnroll != null && LastEnroll.HasCertificate;

        /// <summary>
        /// async void, so callers can't await it; CourseIcon is set after the image load completes,
        /// or to the bundled course image when no URL is present.
        /// </summary>
        async void SetCourseIcon()
        {
            if (!string.IsNullOrEmpty(CourseIconUrl))
            {
                DataServer ds = new DataServer();
                CourseIcon = await ImageUtility.SourceAsync($"{Utility.GetServerInstance(ds.GetServer(), false, true)}/{ CourseIconUrl }");
            }
            else
            {
                CourseIcon = "ic_course.png";
            }
        }

    }
}
