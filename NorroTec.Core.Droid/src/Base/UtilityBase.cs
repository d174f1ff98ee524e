/*
 * Holds shared helpers for the platform code, the display of relative times, sorting files by
 * extension, choosing a file name from an avatar URL, shortening names and building retry text.
 * The methods keep no state and do not depend on each other, so they can be called in any order.
 */
using NorroTec.Core.Enum;
using NorroTec.Core.Helpers;
using System;
using System.Collections.Generic;
using System.Text;
using Xamarin.Forms;

namespace NorroTec.Core.Base
{
    public static class UtilityBase
    {
        /// <summary>
        /// Android maps to 1, iOS to 2 and any other runtime platform to -1.
        /// </summary>
        public static int PlatformId()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    {
                        return 1;
                    }

                case Device.iOS:
                    {
                        return 2;
                    }
                default:
                    {
                        return -1;
                    }
            }
        }

        /// <summary>
        /// Works on the whole elapsed time. A gap of one day or more prints the absolute date.
        /// Otherwise whole hours are shown, truncated, so 5h40m gives "Ha 5 horas". Exactly 1h
        /// fails the strict &gt; test and gives "Ha 60 minutos". A gap of one minute or less, or a
        /// dateTime in the future, gives "Segundos".
        /// </summary>
        public static string DateTimeFormatterAgo(DateTime dateTime)
        {
            var data = new StringBuilder();

            TimeSpan timeSpan = DateTime.Now - dateTime;

            if (timeSpan.TotalDays >= 1)
            {
                data.AppendFormat(dateTime.ToString("dd/MM/yyyy HH:mm"));
            }
            else if (timeSpan.TotalHours > 1)
            {
                data.AppendFormat("Ha {0} horas", (int)timeSpan.TotalHours);
            }
            else if (timeSpan.TotalMinutes > 1)
            {
                data.AppendFormat("Ha {0} minutos", (int)timeSpan.TotalMinutes);
            }
            else
            {
                data.AppendFormat("Segundos");
            }

            return data.ToString();
        }

        /// <summary>
        /// Only the last four characters are compared, in lower case, so four-letter extensions are
        /// stored without a dot. For example, "photo.JPEG" gives "jpeg", which is an Image. Null
        /// names, names shorter than four characters and extensions that match no set give Other.
        /// </summary>
        public static FileTypeEnum GetFileType(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName) && fileName.Length >= 4)
            {
                var fileExtension = fileName.Substring(fileName.Length - 4).ToLower();

                var pdfExtensionSet = new HashSet<string>() { ".pdf" };

                var audioExtensionSet = new HashSet<string>() { ".mp3", ".m3u", ".m4a", ".wav" };

                var imageExtensionSet = new HashSet<string>() { ".jpg", "jpeg", ".png", ".bmp", ".gif" };

                var videoExtensionSet = new HashSet<string>() { ".mp4", ".m4v", "mp4v", ".mpg", "mpeg", ".avi", ".mov" };

                if (pdfExtensionSet.Contains(fileExtension))
                {
                    return FileTypeEnum.Pdf;
                }
                else if (audioExtensionSet.Contains(fileExtension))
                {
                    return FileTypeEnum.Audio;
                }
                else if (imageExtensionSet.Contains(fileExtension))
                {
                    return FileTypeEnum.Image;
                }
                else if (videoExtensionSet.Contains(fileExtension))
                {
                    return FileTypeEnum.Video;
                }
            }

            return FileTypeEnum.Other;
        }

        /// <summary>
        /// Keywords are tried in order, case-insensitively, and the text after the last match is
        /// returned, so "img?userGuid=abc" gives "abc". A keyword with nothing after it falls
        /// through to the next one. If no keyword matches, the result is a new random GUID. A null
        /// avatarUrl throws.
        /// </summary>
        public static string GetFileNameByAvatarUrl(string avatarUrl)
        {
            var listKeywords = new string[]
            {
                "?userGuid=",
                "?UserPicture="
            };

            foreach (var keyWord in listKeywords)
            {
                if (avatarUrl.Contains(keyWord, StringComparison.CurrentCultureIgnoreCase))
                {
                    int i = avatarUrl.LastIndexOf(keyWord, StringComparison.CurrentCultureIgnoreCase) + (keyWord.Length);
                    if (avatarUrl.Length > i)
                    {
                        return avatarUrl.Substring(i);
                    }
                }
            }

            return Guid.NewGuid().ToString(); ;
        }

        /// <summary>
        /// Split always returns at least one element, so indexing is safe. The catch covers a null
        /// name and returns null.
        /// </summary>
        public static string GetFirstName(string name)
        {
            try
            {
                return name.Split(' ')[0];
            }
            catch
            {
                return name;
            }
        }

        /// <summary>
        /// With more than one space-separated part, the first and last are joined, so "Ana Maria
        /// Souza" gives "Ana Souza". A single word comes back unchanged.
        /// </summary>
        public static string GetFirstLastName(string name)
        {
            try
            {
                string[] splitted = name.Split(' ');

                if (splitted.Length > 1)
                {
                    return $"{splitted[0]} {splitted[splitted.Length - 1]}";
                }
                else
                {
                    return splitted[0];
                }
            }
            catch
            {
                return name;
            }
        }

        /// <summary>
        /// Values 0 to 4 show attempt number tries + 1 followed by a line break. Any other count,
        /// including a negative one, shows only "Aguarde".
        /// </summary>
        public static string GetTryWaitText(int tries)
        {
            switch (tries)
            {
                case 0:
                    return $"Tentativa {"1"} Aguarde {Environment.NewLine}";
                case 1:
                    return $"Tentativa {"2"} Aguarde {Environment.NewLine}";
                case 2:
                    return $"Tentativa {"3"} Aguarde {Environment.NewLine}";
                case 3:
                    return $"Tentativa {"4"} Aguarde {Environment.NewLine}";
                case 4:
                    return $"Tentativa {"5"} Aguarde {Environment.NewLine}";
                default:
                    {
                        return "Aguarde";
                    }
            }
        }
    }
}
