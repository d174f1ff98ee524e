using System;

namespace NorroTec.Core
{
    /// <summary>
    /// Course type and status codes as the server sends them, tracking names and parameter keys.
    /// </summary>
    public static class Constants
    {
        #region Course type
        /// <summary>
        /// These are compared with server data, so each must match the server's code text exactly.
        /// </summary>
        public const string COURSE_TYPE_PRE = "PRE";
        public const string COURSE_TYPE_PRC = "PRC";
        public const string COURSE_TYPE_WEB = "WEB";
        public const string COURSE_TYPE_ASS = "ASS";
        public const string COURSE_TYPE_VID = "VID";
        #endregion

        #region Course status code
        public const string COURSE_COURSE_STATUS_CODE_DO = "DO";
        public const string COURSE_COURSE_STATUS_CODE_NS = "NS";
        public const string COURSE_COURSE_STATUS_CODE_UN = "UN";
        #endregion

        #region Tracking
        /// <summary>
        /// Sent as tracking names, so renaming one changes what gets recorded.
        /// </summary>
        public const string APP_TRACKING_COURSE_VIEW = "CourseView";
        public const string APP_TRACKING_COURSE_CERTIFICATE_VIEWER = "CourseCertificateViewer";
        public const string APP_TRACKING_COURSE_CERTIFICATE_DOWNLOAD = "CourseCertificateDownload";
        public const string APP_TRACKING_HEADER_VALBERIO_TOKEN = "ValberioToken";
        #endregion

        #region SysInfo params
        /// <summary>
        /// Parameter keys; each must match the server's key text exactly.
        /// </summary>
        public const string PARAMINFO_CUSTOM_MOBILE_ANDROID_TEXTZOOM = "Custom.Mobile.Android.TextZoom";
        public const string PARAMINFO_CUSTOM_MOBILE_ANDROID_TEXTZOOM_COURSE = "Custom.Mobile.Android.TextZoom.Course";
        #endregion
    }
}
