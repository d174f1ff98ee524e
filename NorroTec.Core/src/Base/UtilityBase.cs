/*
 * Static helpers with fixed Portuguese text and no resource lookups: platform id, relative-time
 * labels, file-type detection from the end of a name, picture file names taken from avatar
 * addresses, name shortening and retry prompts. Each method works only from its arguments, except
 * PlatformId, which reads the runtime platform, and DateTimeFormatterAgo, which reads the current
 * clock.
 */
using NorroTec.Core.Enum;
using System;
using System.Collections.Generic;
using System.Text;
using Xamarin.Forms;

namespace NorroTec.Core.Base
{
    public static class UtilityBase
    {
        /// <summary>
        /// Gives the same mapping as Utility.PlatformId: Android and iOS get their PlatformType
        /// number, and anything else gets Undefined.
        /// </summary>
        public static int PlatformId()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    return (int)PlatformType.Android;
                case Device.iOS:
                    return (int)PlatformType.iOS;
                default:
                    return (int)PlatformType.Undefined;
            }
        }

        public static string DateTimeFormatterAgo(DateTime dateTime)
        {
            StringBuilder stringBuilder = new StringBuilder();

            // A future dateTime gives a negative span, which ends in "Segundos". For example, 90
            // minutes ago gives "Ha 1 horas", and 59 minutes ago gives "Ha 59 minutos".
            TimeSpan ts = DateTime.Now - dateTime;

            // Spans of one day or more show the date and time. Exactly 1 hour or exactly 1 minute
            // falls to the next smaller unit.
            if (ts.TotalDays >= 1)
            {
                // In a custom format, '/' is the culture's date separator, so the output can show
                // another separator on other cultures.
                stringBuilder.AppendFormat(dateTime.ToString("dd/MM/yyyy HH:mm"));
            }
            else if (ts.TotalHours > 1)
            {
                stringBuilder.AppendFormat("Ha {0} horas", (int)ts.TotalHours);
            }
            else if (ts.TotalMinutes > 1)
            {
                stringBuilder.AppendFormat("Ha {0} minutos", (int)ts.TotalMinutes);
            }
            else
            {
                stringBuilder.AppendFormat("Segundos");
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Get file type from file name
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static FileTypeEnum GetFileType(string fileName)
        {
            // Names shorter than four characters, null or empty give Other.
            if (!string.IsNullOrEmpty(fileName) && fileName.Length >= 4)
            {
                // Only the last four characters are compared, lower-cased. That is why four-letter
                // extensions such as "jpeg", "mpeg" and "mp4v" appear without a dot. "clip.MOV"
                // gives Video, and ".webm" gives Other.
                var suffix = fileName.Substring(fileName.Length - 4).ToLower();
                HashSet<string> pdfExtensions = new HashSet<string> { ".pdf" };
                HashSet<string> audioExtensions = new HashSet<string> { ".mp3", ".m3u", ".m4a", ".wav" };
                HashSet<string> imageExtensions = new HashSet<string> { ".jpg", "jpeg", ".png", ".bmp", ".gif" };
                HashSet<string> videoExtensions = new HashSet<string> { ".mp4", ".m4v", "mp4v", ".mpg", "mpeg", ".avi", ".mov" };

                if (pdfExtensions.Contains(suffix))
                {
                    return FileTypeEnum.Pdf;
                }
                else if (audioExtensions.Contains(suffix))
                {
                    return FileTypeEnum.Audio;
                }
                else if (imageExtensions.Contains(suffix))
                {
                    return FileTypeEnum.Image;
                }
                else if (videoExtensions.Contains(suffix))
                {
                    return FileTypeEnum.Video;
                }

            }
            return FileTypeEnum.Other;
        }

        /// <summary>
        /// Extract the file name
        /// </summary>
        /// <param name="avatarUrl"></param>
        /// <returns></returns>
        public static string GetFileNameByAvatarUrl(string avatarUrl)
        {
            string[] patterns = new string[] { "?userGuid=", "?UserPicture=" };
            foreach (var pattern in patterns)
            {
                // Patterns are tried in order and ignore case. The file name is whatever follows
                // the last occurrence, so ".../pic?userGuid=abc" gives "abc". A pattern at the
                // very end of the address moves on to the next pattern.
                if (avatarUrl.Contains(pattern, StringComparison.CurrentCultureIgnoreCase))
                {
                    var indexFileName = avatarUrl.LastIndexOf(pattern, StringComparison.CurrentCultureIgnoreCase) + pattern.Length;
                    if (avatarUrl.Length > indexFileName)
                    {
                        return avatarUrl.Substring(indexFileName);
                    }
                }
            }

            // With no usable pattern, a new GUID is returned, so each call gives a different name.
            // A null avatarUrl throws before this point.
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Get first name from person name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string GetFirstName(string name)
        {
            try
            {
                // Splits on single spaces, so "Ana Maria Silva" gives "Ana" and a leading space
                // gives an empty string. A null name throws and is returned as null by the catch.
                return name.Split(' ')[0];
            }
            catch
            {
                return name;
            }
        }

        /// <summary>
        /// Get first and last name from person name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string GetFirstLastName(string name)
        {
            try
            {
                var names = name.Split(' ');
                // Joins the first and last words: "Ana Maria Silva" gives "Ana Silva". A single
                // word comes back as it is, and a trailing space leaves an empty last word, so
                // "Ana " stays "Ana ".
                return names.Length > 1 ? (names[0] + " " + names[names.Length - 1]) : names[0];
            }
            catch
            {
                return name;
            }
        }

        /// <summary>
        /// Text Wait Connection
        /// </summary>
        /// <param name="tries"></param>
        /// <returns></returns>
        public static string GetTryWaitText(int tries)
        {
            // Fixed-text version of Utility.GetTryWaitText. Tries 0 to 4 show attempt numbers 1 to
            // 5, and any other count gives "Aguarde".
            switch (tries)
            {
                case 0:
                    return string.Format("Tentativa {0} Aguarde {1}", "1", Environment.NewLine);
                case 1:
                    return string.Format("Tentativa {0} Aguarde {1}", "2", Environment.NewLine);
                case 2:
                    return string.Format("Tentativa {0} Aguarde {1}", "3", Environment.NewLine);
                case 3:
                    return string.Format("Tentativa {0} Aguarde {1}", "4", Environment.NewLine);
                case 4:
                    return string.Format("Tentativa {0} Aguarde {1}", "5", Environment.NewLine);
                default:
                    return "Aguarde";
            }
        }
    }
}
