/*
 * Static helpers for the app: reading typed values out of System.Json objects with fallbacks,
 * mapping platform and file extensions to ids or icon names, building images from base64 text,
 * formatting date ranges and wait prompts, and reading device location. ValJson and ValEnum first
 * check that the field exists, then hand the raw value to the Val converters, which return the
 * given fallback on null, empty or unparsable input instead of throwing. The image helpers chain
 * the same way: ValImage from JSON calls ValImage from a string, which calls BytesToImage, and
 * each falls back to a bundled file image. No state is kept between calls.
 */
using FFImageLoading.Forms;
using NorroTec.Core.Enum;
using NorroTec.Core.Resource;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace NorroTec.Core.Base
{
    public static class Utility
    {
        /// <summary>
        /// Maps the running platform to its PlatformType number. Any platform other than Android or
        /// iOS gives Undefined.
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

        /// <summary>
        /// Define the file type
        /// </summary>
        /// <param name="typeDocument"></param>
        /// <param name="extension"></param>
        /// <returns></returns>
        public static string GetResourceFileNameExtension(TypeDocument typeDocument, string extension)
        {
            // Articles, media and broadcasts each get one fixed icon. Only TypeDocument.file looks
            // at the extension, and any unmatched document type gets the generic page icon.
            switch (typeDocument)
            {
                case TypeDocument.file:
                    // Extensions match exactly, without a leading dot and in lower case. So "docx"
                    // gives ic_doc_file.png, while "PDF", ".pdf" or null fall to ic_new_page.png.
                    switch (extension)
                    {
                        case "ai":
                            return "ic_ai_file.png";
                        case "avi":
                            return "ic_avi_file.png";
                        case "bmp":
                            return "ic_bmp_file.png";
                        case "cdr":
                            return "ic_cdr_file.png";
                        case "css":
                            return "ic_css_file.png";
                        case "csv":
                            return "ic_csv_file.png";
                        case "doc":
                            return "ic_doc_file.png";
                        case "docx":
                            return "ic_doc_file.png";
                        case "eps":
                            return "ic_eps_file.png";
                        case "fla":
                            return "ic_fla_file.png";
                        case "gif":
                            return "ic_gif_file.png";
                        case "html":
                            return "ic_html_file.png";
                        case "ico":
                            return "ic_ico_file.png";
                        case "js":
                            return "ic_js_file.png";
                        case "jpg":
                            return "ic_jpg_file.png";
                        case "json":
                            return "ic_json_file.png";
                        case "mov":
                            return "ic_mov_file.png";
                        case "mp3":
                            return "ic_mp3_file.png";
                        case "pdf":
                            return "ic_pdf_file.png";
                        case "php":
                            return "ic_php_file.png";
                        case "png":
                            return "ic_png_file.png";
                        case "ppt":
                            return "ic_ppt_file.png";
                        case "pptx":
                            return "ic_ppt_file.png";
                        case "psd":
                            return "ic_psd_file.png";
                        case "svg":
                            return "ic_svg_file.png";
                        case "swf":
                            return "ic_swf_file.png";
                        case "tiff":
                            return "ic_tiff_file.png";
                        case "ttf":
                            return "ic_ttf_file.png";
                        case "txt":
                            return "ic_txt_file.png";
                        case "wav":
                            return "ic_wav_file.png";
                        case "xls":
                            return "ic_xls_file.png";
                        case "xlsx":
                            return "ic_xls_file.png";
                        case "xml":
                            return "ic_xml_file.png";
                        default:
                            return "ic_new_page.png";
                    };
                case TypeDocument.article:
                    return "ic_article.png";
                case TypeDocument.media:
                    return "ic_media_file.png";
                case TypeDocument.broadcast:
                    return "ic_broadcast.png";
                default: return "ic_new_page.png";
            }
        }

        public static Color EnrollmentStatusColor(string enrollmentStatusCode)
        {
            // Delegates to the Colors instance, which picks the color for the status code.
            return Colors.GetInstance().CourseEnrollmentStatusColor(enrollmentStatusCode);
        }
        /// <summary>
        /// Extension method to get specific type from JsonValue
        /// </summary>
        /// <typeparam name="T">Not supported in PCL projects</typeparam>
        /// <param name="json">Json value</param>
        /// <param name="field">Json Field Name</param>
        /// <param name="defaultValue">Default Value</param>
        /// <returns>value or default value</returns>
        public static T ValJson<T>(System.Json.JsonValue json, string field, T defaultValue) where T : IConvertible
        {
            // A missing field returns defaultValue without touching the JSON value.
            if (!json.ContainsKey(field)) return defaultValue;
            try
            {
                // The branch is chosen by T. Each branch turns the default into text and parses it
                // back: an int default of 0 becomes "0" and then 0 again. Any other T, such as
                // decimal, skips every branch and returns defaultValue.
                if (typeof(T) == typeof(string))
                    return (T)Convert.ChangeType(ValString(json[field], defaultValue.ToString()), typeof(T));
                else if (typeof(T) == typeof(double))
                    return (T)Convert.ChangeType(ValDouble(json[field].ToString(), Double.Parse(defaultValue.ToString())), typeof(T));
                else if (typeof(T) == typeof(long))
                    return (T)Convert.ChangeType(ValLong(json[field].ToString(), long.Parse(defaultValue.ToString())), typeof(T));
                else if (typeof(T) == typeof(int))
                    return (T)Convert.ChangeType(ValInt(json[field].ToString(), Int32.Parse(defaultValue.ToString())), typeof(T));
                else if (typeof(T) == typeof(int) && defaultValue == null)
                    return (T)Convert.ChangeType(ValIntNullable(json[field], null), typeof(T));
                else if (typeof(T) == typeof(bool))
                    return (T)Convert.ChangeType(ValBool(json[field].ToString(), Boolean.Parse(defaultValue.ToString())), typeof(T));
                else if (typeof(T) == typeof(DateTime))
                    return (T)Convert.ChangeType(ValDateTime(json[field].ToString(), DateTime.Parse(defaultValue.ToString())), typeof(T));

            }
            catch { }
            // Reached when the field is missing, T has no branch, or any conversion threw.
            return defaultValue;
        }

        /// <summary>
        /// ValJson without a default: a string falls back to empty, any other type to its default value.
        /// </summary>
        public static T ValJson<T>(System.Json.JsonValue json, string field) where T : IConvertible
        {
            // The cast through object is needed because an empty string cannot be converted to T
            // directly. For other types, default(T) gives 0, false or DateTime.MinValue.
            return ValJson(json, field, typeof(T) == typeof(string) ? (T)(object)string.Empty : default(T));
        }

        /// <summary>
        /// Converter object to string
        /// </summary>
        /// <param name="value"></param>
        /// <param name="emptyValue"></param>
        /// <returns></returns>
        public static string ValString(object value, string emptyValue)
        {
            try
            {
                // Null and the empty string are treated alike. Other objects, JSON values
                // included, are turned into text.
                if (value == null || (value is string && value as string == string.Empty))
                {
                    return emptyValue;
                }

                // Every double quote is removed, not just the outer pair, so a serialized JSON
                // string comes back without its quotes.
                return value.ToString().Replace("\"", "");
            }
            catch
            {
                return emptyValue;
            }
        }

        /// <summary>
        /// Converter object to int
        /// </summary>
        /// <param name="value"></param>
        /// <param name="emptyValue"></param>
        /// <returns></returns>
        public static int ValInt(object value, int emptyValue = 0)
        {
            try
            {
                if (value == null || (value is string && value as string == string.Empty))
                {
                    return emptyValue;
                }

                int t;
                // Only string inputs can parse: "as string" gives null for any other object, even
                // a boxed int such as 5, and TryParse(null) fails, so emptyValue is returned.
                // "12.5" also gives emptyValue, while surrounding spaces in " 12 " are accepted.
                if (Int32.TryParse(value as string, out t))
                    return t;
                return emptyValue;
            }
            catch
            {
                return emptyValue;
            }
        }

        /// <summary>
        /// Converter object to int?
        /// </summary>
        /// <param name="value"></param>
        /// <param name="emptyValue"></param>
        /// <returns></returns>
        public static int? ValIntNullable(object value, int? emptyValue = null)
        {
            try
            {
                if (value == null || (value is string && value as string == string.Empty))
                {
                    return emptyValue;
                }

                int t;
                // Follows the same rules as ValInt. A non-string or non-integer input gives
                // emptyValue, which is null unless a value is passed.
                if (Int32.TryParse(value as string, out t))
                    return t;
                return emptyValue;
            }
            catch
            {
                return emptyValue;
            }
        }

        /// <summary>
        /// Converter object to long
        /// </summary>
        /// <param name="value"></param>
        /// <param name="emptyValue"></param>
        /// <returns></returns>
        public static long ValLong(object value, long emptyValue)
        {
            try
            {
                if (value == null || (value is string && value as string == string.Empty))
                {
                    return emptyValue;
                }

                // Convert.ToInt64 accepts numbers and numeric text. The string "12.5" throws and
                // gives emptyValue, while a double 12.7 rounds to 13.
                return Convert.ToInt64(value);
            }
            catch
            {
                return emptyValue;
            }
        }

        /// <summary>
        /// Converter object to double
        /// </summary>
        /// <param name="value"></param>
        /// <param name="emptyValue"></param>
        /// <returns></returns>
        public static double ValDouble(object value, double emptyValue = 0)
        {
            try
            {
                if (value == null || (value is string && value as string == string.Empty))
                {
                    return emptyValue;
                }
                // Both ',' and '.' become the current culture's decimal separator, so "1.5" and
                // "1,5" both read as 1.5. A value with group separators such as "1,234.5" turns
                // into two separators, fails, and returns emptyValue.
                return Convert.ToDouble(value.ToString().Replace(",", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator).Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator));
            }
            catch
            {
                return emptyValue;
            }
        }

        /// <summary>
        /// Converter object to bool
        /// </summary>
        /// <param name="value"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static bool ValBool(object value, bool defaultValue = false)
        {
            try
            {
                if (value == null || (value is string && value as string == string.Empty))
                {
                    return defaultValue;
                }
                // Only strings parse, case-insensitively. "1", "yes" or a boxed bool give
                // defaultValue.
                bool result; if (Boolean.TryParse(value as string, out result)) return result;
                return defaultValue;
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Converter object to DateTime
        /// </summary>
        /// <param name="value"></param>
        /// <param name="emptyValue"></param>
        /// <returns></returns>
        public static DateTime ValDateTime(object value, DateTime emptyValue)
        {
            try
            {
                if (value == null || (value is string && value as string == string.Empty))
                {
                    return emptyValue;
                }
                // Quotes are stripped first, so JSON string dates parse. Parsing uses the current
                // culture.
                DateTime result; if (DateTime.TryParse(value.ToString().Replace("\"", ""), out result)) return result;
                return emptyValue;
            }
            catch
            {
                return emptyValue;
            }
        }

        /// <summary>
        /// Converter object to enum
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="json"></param>
        /// <param name="field"></param>
        /// <param name="enumType"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static T ValEnum<T>(System.Json.JsonValue json, string field, Type enumType, T defaultValue) where T : struct
        {
            if (!json.ContainsKey(field)) return defaultValue;
            // enumType is passed along for the overload, but the target enum is T itself.
            return ValEnum(enumType, json[field], defaultValue);
        }

        /// <summary>
        /// Converter object to enum
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="enumType"></param>
        /// <param name="value"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static T ValEnum<T>(Type enumType, object value, T defaultValue) where T : struct
        {
            try
            {
                T result;
                // The value is unquoted by ValString and matched to an enum name ignoring case, so
                // "\"video\"" matches a member named Video. Enum.TryParse also accepts numeric
                // text such as "7", even when no member has that value.
                if (System.Enum.TryParse(ValString(value, string.Empty), true, out result))
                    return result;
                else return defaultValue;
            }
            catch
            {
                return defaultValue;
            }
        }


        /// <summary>
        /// Converter json field to Image
        /// </summary>
        /// <param name="json"></param>
        /// <param name="field"></param>
        /// <param name="imageDefault"></param>
        /// <returns></returns>
        public static ImageSource ValImage(System.Json.JsonValue json, string field, string imageDefault)
        {
            // A missing field gives the default image file. A present field is cast to string
            // before the string overload applies its fallbacks.
            if (!json.ContainsKey(field)) return ImageSource.FromFile(imageDefault);
            return ValImage((string)json[field], imageDefault);
        }

        /// <summary>
        /// Converter string to Image
        /// </summary>
        /// <param name="value"></param>
        /// <param name="imageDefault"></param>
        /// <returns></returns>
        public static ImageSource ValImage(string value, string imageDefault)
        {
            try
            {
                // Null or empty text gives the default image. Anything else is treated as base64
                // image data.
                if (value == null || value == string.Empty)
                {
                    return ImageSource.FromFile(imageDefault);
                }

                return BytesToImage(value, imageDefault);
            }
            catch
            {
                return ImageSource.FromFile(imageDefault);
            }
        }

        /// <summary>
        /// Converter byte to Image
        /// </summary>
        /// <param name="byteString"></param>
        /// <param name="imageDefault"></param>
        /// <returns></returns>
        public static ImageSource BytesToImage(string byteString, string imageDefault)
        {
            try
            {
                // Only PNG and JPG data-URI prefixes are removed. Any other prefix is left in
                // place and decoding it later fails.
                if (byteString.Contains("data:image/png;base64,"))
                {
                    byteString = byteString.Replace("data:image/png;base64,", "");
                }
                if (byteString.Contains("data:image/jpg;base64,"))
                {
                    byteString = byteString.Replace("data:image/jpg;base64,", "");
                }

                // Text that was only a prefix becomes empty here and gets the default image.
                if (string.IsNullOrEmpty(byteString))
                {
                    return ImageSource.FromFile(imageDefault);
                }
                // Decoding runs inside the stream factory each time the image is loaded, not in
                // this method. So bad base64 text is not caught by the catch below and only fails
                // when the image is read.
                var imageSource = ImageSource.FromStream(() =>
                {
                    return new MemoryStream(Convert.FromBase64String(byteString));
                });
                return imageSource;
            }
            catch (Exception)
            {
                // A null byteString throws on Contains and lands here. Without a default name, the
                // result is null rather than an image.
                if (string.IsNullOrEmpty(imageDefault))
                {
                    return null;
                }
                return ImageSource.FromFile(imageDefault);
            }
        }

        /// <summary>
        /// Gets Server full address
        /// </summary>
        /// <param name="server"></param>
        /// <param name="isHttps"></param>
        /// <param name="addInstance"></param>
        /// <returns></returns>
        public static string GetServerInstance(this Model.Server server, bool isHttps = false, bool addInstance = true)
        {
            // Picks Https or Http and appends "/" plus the instance when addInstance is set and an
            // instance exists. For example, {Http} with instance lms gives {Http}/lms, and with
            // addInstance false just {Http}.
            return string.Format("{0}{1}", isHttps ? server.Https : server.Http, addInstance && !string.IsNullOrEmpty(server.Instance) ? string.Format("/{0}", server.Instance) : "");
        }

        /// <summary>
        /// Remove tags from text
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static string StripTagsRegexCompiled(string source)
        {
            // The lazy ".*?" removes each tag on its own, so "<b>Hi</b>" becomes "Hi". "." does
            // not match a newline, so a tag split across lines stays. A null source throws
            // ArgumentNullException.
            Regex semTagRegex = new Regex("<.*?>", RegexOptions.Compiled);
            return semTagRegex.Replace(source, string.Empty);
        }

        public static Color GetColorCorrectionFactor(Color colour, double amount)
        {
            // Keeps the red, green and blue parts and replaces the alpha with amount, on Xamarin's
            // 0 to 1 scale. So 0.5 gives the same color at half opacity.
            return Color.FromRgba(colour.R, colour.G, colour.B, amount);
        }

        #region resource images
        /// <summary>
        /// Home backgroung
        /// </summary>
        /// <param name="light"></param>
        /// <param name="dark"></param>
        /// <returns></returns>
        public static string GetResourceHome(string light, string dark)
        {
            // Returns light when the customization says the home background is light, otherwise
            // dark.
            return CustomizationApp.GetCustomization().HomeLightColor ? light : dark;
        }

        /// <summary>
        /// NavigationBar backgroung
        /// </summary>
        /// <param name="light"></param>
        /// <param name="dark"></param>
        /// <returns></returns>
        public static string GetResourceNavigationBar(string light, string dark)
        {
            // The same choice, driven by the navigation bar's light-color flag.
            return CustomizationApp.GetCustomization().NavigationBarLightColor ? light : dark;
        }
        #endregion

        public static string DateRange(object ds, object de)
        {
            // "-" is the result when neither date is usable.
            string strValue = "-";
            try
            {
                DateTime? dtInitial = null;
                DateTime? dtFinal = null;
                // Null, DBNull and a DateTime equal to MinValue all count as no date. Strings are
                // parsed by Convert.ToDateTime.
                if (ds != null && !Convert.IsDBNull(ds) &&
                     !(ds is DateTime && ((DateTime)ds) == DateTime.MinValue))
                {
                    dtInitial = Convert.ToDateTime(ds);
                }

                if (de != null && !Convert.IsDBNull(de) &&
                    !(de is DateTime && ((DateTime)de) == DateTime.MinValue))
                {
                    dtFinal = Convert.ToDateTime(de);
                }

                if (dtInitial != null && dtFinal != null)
                {
                    // On different days, both ends are shown in general format. On the same day,
                    // the date is shown once, for example "{short date} 9:00 {to} 10:00".
                    if (dtInitial.Value.Date != dtFinal.Value.Date)
                    {
                        strValue = string.Format("{0:g} {1} {2:g}", dtInitial.Value, AppResource.to, dtFinal.Value);
                    }
                    else
                    {
                        strValue = string.Format("{0} {1} {2} {3}", dtInitial.Value.ToShortDateString(), dtInitial.Value.ToShortTimeString(), AppResource.to, dtFinal.Value.ToShortTimeString());
                    }
                }
                else if (dtInitial != null)
                {
                    strValue = string.Format("{0:g}", dtInitial);
                }
                else if (dtFinal != null)
                {
                    // With only an end date, the missing start is shown as "??".
                    strValue = "?? - " + string.Format("{0:g}", dtFinal);
                }
            }
            catch{
                // Any conversion failure, such as unparsable text, gives an empty string rather
                // than "-".
                strValue = string.Empty;
            }

            return strValue;
        }

        /// <summary>
        /// Text Wait Connection
        /// </summary>
        /// <param name="tries"></param>
        /// <returns></returns>
        public static string GetTryWaitText(int tries)
        {
            // Tries 0 to 4 name the first to fifth attempt in the localized TryWait text. Any
            // other count, negative included, gives the plain Wait text.
            switch(tries)
            { 
                case 0:
                    return string.Format(AppResource.TryWait, AppResource.First, Environment.NewLine);
                case 1:
                    return string.Format(AppResource.TryWait, AppResource.Second, Environment.NewLine);
                case 2:
                    return string.Format(AppResource.TryWait, AppResource.Third, Environment.NewLine);
                case 3:
                    return string.Format(AppResource.TryWait, AppResource.Fourth, Environment.NewLine);
                case 4:
                    return string.Format(AppResource.TryWait, AppResource.Fifth, Environment.NewLine);
                default:
                    return AppResource.Wait;
            }
        }

        /// <summary>
        /// Get icon from gamefication type
        /// </summary>
        /// <param name="objectType"></param>
        /// <returns></returns>
        public static ImageSource GetMilesTypeImage(int objectType)
        {
            return Xamarin.Forms.ImageSource.FromFile("ic_gamefication.png");
        }

        /// <summary>
        /// Check whether the instant is within the period
        /// </summary>
        /// <param name="instant"></param>
        /// <param name="dtStart"></param>
        /// <param name="dtEnd"></param>
        /// <returns></returns>
        public static bool Between(this DateTime instant, DateTime dtStart, DateTime dtEnd)
        {
            // Two MinValue bounds mean no period, so every instant counts as inside it.
            if (dtStart == DateTime.MinValue && dtEnd == DateTime.MinValue)
                return true;
            // With only dtEnd at MinValue and a real dtStart, this check throws. With only dtStart
            // at MinValue, the test reduces to instant not after dtEnd.
            if (dtStart > dtEnd)
                throw new ArgumentException("dtStart may not be after dtEnd", "dtStart");
            // Both bounds are inclusive.
            return instant >= dtStart && instant <= dtEnd;
        }

        /// <summary>
        /// Merge list
        /// </summary>
        /// <param name="source"></param>
        /// <param name="items"></param>
        /// <returns></returns>
        public static IEnumerable<T> UnionData<T>(bool inverse, IEnumerable<T> source, params T[] items)
        {
            // With no source, items are returned as given, so duplicates are not removed on this
            // path.
            if (source == null)
                return items;
            // Union removes duplicates and keeps first-seen order. With source [1,2] and items
            // [2,3], the result is 1,2,3, or 2,3,1 when inverse is set.
            if (!inverse)
                return source.Union(items);
            else
                return items.Union(source);
        }

        /// <summary>
        /// Uppercase only first characters
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string UppercaseWords(string value)
        {
            // A null value throws here. An empty string returns empty.
            char[] array = value.ToCharArray();
            if (array.Length >= 1)
            {
                if (char.IsLower(array[0]))
                {
                    array[0] = char.ToUpper(array[0]);
                }
            }
            for (int i = 1; i < array.Length; i++)
            {
                // Only a plain space starts a new word, so letters after tabs or hyphens stay as
                // they are. Existing capitals are never lowered: "ana mARIA" gives "Ana MARIA".
                if (array[i - 1] == ' ')
                {
                    if (char.IsLower(array[i]))
                    {
                        array[i] = char.ToUpper(array[i]);
                    }
                }
            }
            return new string(array);
        }

        /// <summary>
        /// check notification type by tag name
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        public static int GetNotificationType(string tag)
        {
            int type = 0;
            try
            {
                // A tag without ':' keeps type 0.
                if (!string.IsNullOrEmpty(tag) && tag.Contains(@":"))
                {
                    // The key is the text before the first ':' of the first ';' segment, so
                    // "T:12;x" gives "T". The match is case-sensitive, and unknown keys leave 0.
                    switch (tag.Contains(@";") ? tag.Split(';')[0].Split(':')[0] : tag.Split(':')[0])
                    {
                        case "N":
                            type = (int)TypeNotification.new_content;
                            break;
                        case "D":
                            type = (int)TypeNotification.corporative_discussions;
                            break;
                        case "T":
                            type = (int)TypeNotification.training;
                            break;
                        case "A":
                            type = (int)TypeNotification.evaluate_me;
                            break;
                        case "Z":
                            type = (int)TypeNotification.questionnaire;
                            break;
                    }
                }
            }
            catch { }

            return type;
        }

        /// <summary>
        /// Device position sent with the usage tracking; null when geolocation is unavailable or off.
        /// </summary>
        public static async System.Threading.Tasks.Task<Plugin.Geolocator.Abstractions.Position> GetCurrentLocation()
        {
            var locator = Plugin.Geolocator.CrossGeolocator.Current;
            if (!locator.IsGeolocationAvailable || !locator.IsGeolocationEnabled)
                return null;
            // Waits up to 10 seconds for a fix. Exceptions from GetPositionAsync are not caught
            // here.
            return await locator.GetPositionAsync(TimeSpan.FromSeconds(10));
        }
    }
}
