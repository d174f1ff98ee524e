/*
 * Gives each named functionality a fixed numeric code that depends on member position, and ends
 * with three aliases that reuse earlier values so the old and new names compare equal.
 */
using System;

namespace NorroTec.Core.Enum
{
    /// <summary>
    /// Members after Track = 26 are numbered implicitly (27 onward), so insert new ones only at the
    /// end. ApiTrack checks TrackFilterStatus from this list.
    /// </summary>
    public enum TypeFunctionality
    {
        SortByPublishDate = 0,
        LibraryItemRead = 1,
        CanCourseStart = 2,
        DetailCourse = 3,
        SysInfo = 4,
        GetParams = 5,
        LibrariesByCategories = 6,
        Agreements = 7,
        InfinityListNotification = 8,
        InfinityListLibrary = 9,
        InfinityListCourse = 10,
        InfinityListCourseClass = 11,
        LibrariesByTags = 12,
        LibrariesIconURL = 13,
        AssessmentList = 14,
        AssessmentInDetailsOfCourses = 15,
        CheckPendencies = 16,
        QrCode = 17,
        NewHome = 18,
        Gamefication = 19,
        ClassInfo = 20,
        LostPassword = 21,
        UploadVideo = 22,
        Miles = 23,
        LibraryCategory = 24,
        News = 25,
		Track = 26,
		/// <summary>
		/// Implicit numbering continues from Track, so this member is 27, TrackFilterStatus is 34
		/// and OneSignalPushNotification is 46; moving or inserting a line shifts every later code.
		/// </summary>
		LibraryItemReadPercentage,
        TrackingUserApp,
        VerifyTrackAccess,
        DocumentById,
        CourseById,
        SubTrack,
        AccessRestrictionPeriod,
        TrackFilterStatus,
        TrackHistory,
        CourseFileDownload,
        WithoutCatalog, 
        GamificationUserRanking,
        FilterCourseTypeCode,
        CourseCoverInfo,
        FilterCourseCategoryAndSubCategory,
        CourseCertificate,
        NotificationAppSetClicked,
        MeetingAlert,
        UserData,
        OneSignalPushNotification,
        /// <summary>
        /// Each alias equals its target: SelectFromCatalog is 10, ConsultCatalogWithinMyCourses is
        /// 37 and CourseCategory is 41. A member added below without a value would follow 41 and
        /// take 42, the same code as CourseCertificate.
        /// </summary>
        SelectFromCatalog = InfinityListCourse,
        ConsultCatalogWithinMyCourses = WithoutCatalog,
        CourseCategory = FilterCourseCategoryAndSubCategory
    }
}
