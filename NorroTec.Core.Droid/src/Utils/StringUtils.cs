/*
 * String helpers: keep only digits, or cut text to a maximum length with an optional ending
 * marker.
 */
using System;
using System.Text.RegularExpressions;

namespace NorroTec.Core.Utils
{
    public static class StringUtils
    {
        public static string getOnlyNumbers(string str)
        {
            return Regex.Replace(str, "[^0-9]", "");
        }

        public static string TruncateString(string text, int length, string finalizeCharacters)
        {
            if (String.IsNullOrEmpty(text))
            {
                text = "";
            }

            // A length of zero or less returns the text unchanged. Null or empty text becomes "".
            if (text.Length > length && length > 0)
            {
                if (finalizeCharacters.Length > 0)
                {
                    // The marker counts toward length: "abcdefgh" with 5 and "..." gives "ab...".
                    return text.Substring(0, length - finalizeCharacters.Length) + finalizeCharacters;
                }
                else
                {
                    return text.Substring(0, length);
                }
            }
            else
            {
                return text;
            }


        }


    }
}
