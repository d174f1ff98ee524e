/*
 * Decides whether a feature is available by comparing the server's numeric version with the
 * minimum version listed for that feature. A separate list of custom features passes without the
 * version check. The version table is built on the first check and kept in a static field. Custom
 * features can be added at any time through AddFunctionalitiesCustom.
 */
using NorroTec.Core.Data;
using NorroTec.Core.Enum;
using System.Collections.Generic;
using System.Linq;

namespace NorroTec.Core.Base
{
    public class Functionality
    {
        /// <summary>
        /// Maps each feature to its minimum server version; filled lazily by LoadFunctionalities.
        /// </summary>
        private static Dictionary<TypeFunctionality, int> functionalities;

        /// <summary>
        /// Holds features enabled without a version check; it is null until the first
        /// AddFunctionalitiesCustom, and duplicates are kept.
        /// </summary>
        private static List<TypeFunctionality> functionalitiesCustom;
        public static void AddFunctionalitiesCustom(TypeFunctionality functionality)
        {
            if(functionalitiesCustom == null)
            {
                functionalitiesCustom = new List<TypeFunctionality>();
            }

            functionalitiesCustom.Add(functionality);
        }

        /// <summary>
        /// Builds a fresh table, stores it in the static field and also returns it. Each feature
        /// appears once, since Dictionary.Add throws on a repeated key.
        /// </summary>
        private static Dictionary<TypeFunctionality, int> LoadFunctionalities()
        {
            functionalities = new Dictionary<TypeFunctionality, int>();
            functionalities.Add(TypeFunctionality.SortByPublishDate, 362);

            functionalities.Add(TypeFunctionality.LibraryItemRead, 362);

            functionalities.Add(TypeFunctionality.CanCourseStart, 362);

            functionalities.Add(TypeFunctionality.DetailCourse, 362);

            functionalities.Add(TypeFunctionality.SysInfo, 362);

            functionalities.Add(TypeFunctionality.GetParams, 364);

            functionalities.Add(TypeFunctionality.LibrariesByCategories, 364);

            functionalities.Add(TypeFunctionality.Agreements, 364);

            functionalities.Add(TypeFunctionality.InfinityListNotification, 364);

            functionalities.Add(TypeFunctionality.InfinityListLibrary, 364);

            functionalities.Add(TypeFunctionality.InfinityListCourse, 364);
            functionalities.Add(TypeFunctionality.InfinityListCourseClass, 364);

            functionalities.Add(TypeFunctionality.LibrariesByTags, 364);

            functionalities.Add(TypeFunctionality.LibrariesIconURL, 364);

            functionalities.Add(TypeFunctionality.AssessmentList, 365);
            functionalities.Add(TypeFunctionality.AssessmentInDetailsOfCourses, 365);

            functionalities.Add(TypeFunctionality.CheckPendencies, 365);

            functionalities.Add(TypeFunctionality.QrCode, 366);

            functionalities.Add(TypeFunctionality.NewHome, 367);
            functionalities.Add(TypeFunctionality.Gamefication, 367);

            functionalities.Add(TypeFunctionality.ClassInfo, 368);

            functionalities.Add(TypeFunctionality.LostPassword, 368);
            functionalities.Add(TypeFunctionality.UploadVideo, 368);
            functionalities.Add(TypeFunctionality.Miles, 368);

            functionalities.Add(TypeFunctionality.LibraryCategory, 401);

            functionalities.Add(TypeFunctionality.News, 402);

            functionalities.Add(TypeFunctionality.LibraryItemReadPercentage, 403);

            functionalities.Add(TypeFunctionality.Track, 404);
            functionalities.Add(TypeFunctionality.TrackingUserApp, 404);

            functionalities.Add(TypeFunctionality.DocumentById, 422);
            functionalities.Add(TypeFunctionality.CourseById, 422);

            functionalities.Add(TypeFunctionality.SubTrack, 425);

            functionalities.Add(TypeFunctionality.VerifyTrackAccess, 500);
            functionalities.Add(TypeFunctionality.CourseCoverInfo, 500);

            functionalities.Add(TypeFunctionality.AccessRestrictionPeriod, 513);

            functionalities.Add(TypeFunctionality.TrackFilterStatus, 515);
            functionalities.Add(TypeFunctionality.TrackHistory, 515);

            functionalities.Add(TypeFunctionality.CourseFileDownload, 518);
            functionalities.Add(TypeFunctionality.WithoutCatalog, 518);
            functionalities.Add(TypeFunctionality.GamificationUserRanking, 518);

            functionalities.Add(TypeFunctionality.FilterCourseTypeCode, 519);

            functionalities.Add(TypeFunctionality.FilterCourseCategoryAndSubCategory, 520);

            functionalities.Add(TypeFunctionality.CourseCertificate, 520);

            return functionalities;
        }

        /// <summary>
        /// Reads system info anew on every call; without it the answer is false, even for custom
        /// features, because the custom list is checked only later. A listed feature passes when
        /// its minimum is at most VersionNumeric. For example, QrCode needs 366, so a server at 365
        /// gets false and one at 366 or 401 gets true. A feature missing from the table passes only
        /// if it was added as custom.
        /// </summary>
        public static bool ValidateFunctionality(TypeFunctionality functionality)
        {
            DataSysInfo dataSysInfo = new DataSysInfo();

            var sysInfo = dataSysInfo.GetSysInfo();
            
            if (sysInfo == null)
            {
                return false;
            }

            if(functionalities == null)
            {
                LoadFunctionalities();
            }

            // The filter can match only the feature's own entry, so this is a key lookup plus the
            // version comparison, OR'd with membership in the custom list.
            return functionalities
                .Where(f => f.Key == functionality && f.Value <= sysInfo.VersionNumeric).Count() > 0 || (functionalitiesCustom != null && functionalitiesCustom.Contains(functionality));
        }
    }
}
