/*
 * Helpers for extracting digits and for truncating text to a length.
 */
using System;
using System.Text.RegularExpressions;

namespace NorroTec.Core.Utils
{
    public static class StringUtils
    {
        /// <summary>
        /// Removes every non-digit: "(11) 98-7" gives "11987".
        /// </summary>
        public static string getOnlyNumbers(string str) 
        {
            return Regex.Replace(str, @"[^0-9]", "");
        }
        public static string TruncateString(string text, int length, string finalizeCharacters)
        {
            if (string.IsNullOrEmpty(text))
            {
                text = "";
            }

            // The suffix counts within length: "abcdefgh", 5, ".." gives "abc..". A suffix longer
            // than length makes Substring throw.
            if (text.Length > length && length > 0)
            {
                if (finalizeCharacters.Length > 0)
                    return text.Substring(0, length - finalizeCharacters.Length) + finalizeCharacters;
                else
                    return text.Substring(0, length);
            }
            return text;
        }
    }
}
