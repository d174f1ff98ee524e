/*
 * Decides whether a feature may be used by comparing the minimum server version listed for it with
 * the version in the stored system info. The version table is built lazily into a static
 * dictionary on the first check. AddFunctionalitiesCustom keeps a separate static list of features
 * that are switched on regardless of version. ValidateFunctionality combines both: a feature
 * passes if its listed version is at or below the server's, or if it is in the custom list, but
 * only when system info is available.
 */
using NorroTec.Core.Data;
using NorroTec.Core.Enum;
using NorroTec.Core.Interfaces;
using NorroTec.Core.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace NorroTec.Core.Base
{
    public class Functionality
    {
        /// <summary>
        /// Maps each feature to its minimum server version as a dotted string parsed with
        /// System.Version; null until the first ValidateFunctionality call.
        /// </summary>
        private static Dictionary<TypeFunctionality, string> functionalities;
        /// <summary>
        /// Features enabled without a version check; the list is created on the first
        /// AddFunctionalitiesCustom call, and duplicates are kept.
        /// </summary>
        private static List<TypeFunctionality> functionalitiesCustom;

        public static void AddFunctionalitiesCustom(TypeFunctionality functionality)
        {
            if (functionalitiesCustom == null) functionalitiesCustom = new List<TypeFunctionality>();

            functionalitiesCustom.Add(functionality);
        }

        private static Dictionary<TypeFunctionality, string> LoadFunctionalities()
        {
            // Dictionary.Add throws on a repeated key, so each feature may appear only once in
            // this table; the method runs only while the field is null, so the table is filled
            // once.
            functionalities = new Dictionary<TypeFunctionality, string>();
            functionalities.Add(TypeFunctionality.SortByPublishDate, "3.6.2");
            functionalities.Add(TypeFunctionality.LibraryItemRead, "3.6.2");
            functionalities.Add(TypeFunctionality.CanCourseStart, "3.6.2");
            functionalities.Add(TypeFunctionality.DetailCourse, "3.6.2");
            functionalities.Add(TypeFunctionality.SysInfo, "3.6.2");

            functionalities.Add(TypeFunctionality.GetParams, "3.6.4");
            functionalities.Add(TypeFunctionality.LibrariesByCategories, "3.6.4");
            functionalities.Add(TypeFunctionality.Agreements, "3.6.4");
            functionalities.Add(TypeFunctionality.InfinityListNotification, "3.6.4");
            functionalities.Add(TypeFunctionality.InfinityListLibrary, "3.6.4");
            functionalities.Add(TypeFunctionality.InfinityListCourse, "3.6.4");
            functionalities.Add(TypeFunctionality.InfinityListCourseClass, "3.6.4");
            functionalities.Add(TypeFunctionality.LibrariesByTags, "3.6.4");
            functionalities.Add(TypeFunctionality.LibrariesIconURL, "3.6.4");

            functionalities.Add(TypeFunctionality.AssessmentList, "3.6.5");
            functionalities.Add(TypeFunctionality.AssessmentInDetailsOfCourses, "3.6.5");
            functionalities.Add(TypeFunctionality.CheckPendencies, "3.6.5");

            functionalities.Add(TypeFunctionality.QrCode, "3.6.6");

            functionalities.Add(TypeFunctionality.NewHome, "3.6.7");
            functionalities.Add(TypeFunctionality.Gamefication, "3.6.7");

            functionalities.Add(TypeFunctionality.ClassInfo, "3.6.8");
            functionalities.Add(TypeFunctionality.LostPassword, "3.6.8");
            functionalities.Add(TypeFunctionality.UploadVideo, "3.6.8");
            functionalities.Add(TypeFunctionality.Miles, "3.6.8");

            functionalities.Add(TypeFunctionality.LibraryCategory, "4.0.1");

            functionalities.Add(TypeFunctionality.News, "4.0.2");

            functionalities.Add(TypeFunctionality.LibraryItemReadPercentage, "4.0.3");

            functionalities.Add(TypeFunctionality.Track, "4.0.4");
            functionalities.Add(TypeFunctionality.TrackingUserApp, "4.0.4");

            functionalities.Add(TypeFunctionality.DocumentById, "4.2.2");
            functionalities.Add(TypeFunctionality.CourseById, "4.2.2");

            functionalities.Add(TypeFunctionality.SubTrack, "4.2.5");

            functionalities.Add(TypeFunctionality.VerifyTrackAccess, "5.0.0");
            functionalities.Add(TypeFunctionality.CourseCoverInfo, "5.0.0");

            functionalities.Add(TypeFunctionality.AccessRestrictionPeriod, "5.1.3");

            functionalities.Add(TypeFunctionality.TrackFilterStatus, "5.1.5");
            functionalities.Add(TypeFunctionality.TrackHistory, "5.1.5");

            functionalities.Add(TypeFunctionality.CourseFileDownload, "5.1.8");
            functionalities.Add(TypeFunctionality.WithoutCatalog, "5.1.8");
            functionalities.Add(TypeFunctionality.GamificationUserRanking, "5.1.8");

            functionalities.Add(TypeFunctionality.FilterCourseTypeCode, "5.1.9");
            functionalities.Add(TypeFunctionality.MeetingAlert, "5.1.9");
            functionalities.Add(TypeFunctionality.CourseCertificate, "5.1.9");

            // Versions compare numerically per component, so "5.1.10" ranks above "5.1.9" even
            // though it sorts lower as text.
            functionalities.Add(TypeFunctionality.FilterCourseCategoryAndSubCategory, "5.1.10");

            functionalities.Add(TypeFunctionality.NotificationAppSetClicked, "5.2.1");
            // These entries sit out of numeric order. 5.1.20 is below 5.2.1 because the second
            // components compare 1 < 2, so a 5.2.1 server gets all three features while a 5.1.20
            // server gets only the last two.
            functionalities.Add(TypeFunctionality.UserData, "5.1.20");
            functionalities.Add(TypeFunctionality.OneSignalPushNotification, "5.1.20");
            return functionalities;
        }

        public static bool ValidateFunctionality(TypeFunctionality functionality)
        {
            // System info is fetched again on every check; when none is stored the result is
            // false, even for features in the custom list.
            DataSysInfo dataSysInfo = new DataSysInfo();
            SysInfoData sysInfo = dataSysInfo.GetSysInfo();
            if (sysInfo == null) return false;

            if (functionalities == null) LoadFunctionalities();

            // The && short-circuits, so sysInfo.Version is parsed only for the entry whose key
            // matches, and a version string Version cannot parse then throws. Example: with server
            // version 4.0.4, Track (4.0.4) passes, while SubTrack (4.2.5) fails unless it was
            // added as custom.
            return functionalities.Where(f => (f.Key == functionality) && (new Version(f.Value) <= new Version(sysInfo.Version))).Count() > 0 || (functionalitiesCustom != null ? functionalitiesCustom.Contains(functionality) : false);
        }
    }
}
