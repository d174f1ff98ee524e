/*
 * Named functionalities, numbered implicitly from SortByPublishDate = 0 in declaration order. Six
 * members carry a Description attribute holding extra comma-separated data, and the rest carry
 * none. That text lives on the field's metadata, so reading it takes reflection on the enum
 * member, not the numeric value.
 */
namespace NorroTec.Core.Enum
{
public enum TypeFunctionality
{
    SortByPublishDate,
    LibraryItemRead,
    CanCourseStart,
    DetailCourse,
    SysInfo,
    GetParams,
    LibrariesByCategories,
    /// <summary>
    /// Each Description is one comma-separated string: a leading name or path segment, then
    /// GUID-formatted values.
    /// </summary>
    [System.ComponentModel.Description("Agreements,eaf4b96a-cb72-4c00-be08-7a110f658f11,0c399f30-d5eb-4745-aaa9-677ae547e21a")] Agreements,
    [System.ComponentModel.Description("Notification/Infinity,72a24635-c90b-414e-bb22-72a84fff6931,8f0b3cb6-32f1-460a-a668-f6e3abc55118")] InfinityListNotification,
    [System.ComponentModel.Description("Library/Infinity,9a7ccadd-23dd-4519-bf79-8b9baa4da479,688702e3-f7e4-42a0-a197-c87b315cbe2e")] InfinityListLibrary,
    /// <summary>
    /// The last two values here repeat the two values listed for Agreements.
    /// </summary>
    [System.ComponentModel.Description("Course/Infinity,f5c54806-5ca1-4f99-ba91-2921386fcc3c,eaf4b96a-cb72-4c00-be08-7a110f658f11,0c399f30-d5eb-4745-aaa9-677ae547e21a")] InfinityListCourse,
    InfinityListCourseClass,
    LibrariesByTags,
    LibrariesIconURL,
    AssessmentList,
    AssessmentInDetailsOfCourses,
    CheckPendencies,
    QrCode, 
    NewHome,
    [System.ComponentModel.Description("this.gamification,94741f71-12bc-4f7f-844e-501ac5af6cd4,91e267ba-e153-44a0-9ee8-da79d45999fd,2eea53dc-ac23-4d1d-912e-7ca9f40e941a,17859ba5-425d-4257-b8d3-6be585ccdd0a,a5db4368-f728-4d97-bb00-fe30c08b9e79,eedbf5ba-9154-42c2-9878-ddb5095f79be,c0b972c6-acad-43d6-a4b4-af8b601fa4d0")] Gamefication,
    ClassInfo,
    LostPassword,
    UploadVideo,
    [System.ComponentModel.Description("Miles,3bc30668-ceba-4a00-9850-8cb57a3989d9")] Miles,
	LibraryCategory,

	News,
	Track,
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
    /// <summary>
    /// CourseCertificate is 42. Inserting a member anywhere above shifts it, and every member in
    /// between, up by one.
    /// </summary>
    CourseCertificate
}
}
