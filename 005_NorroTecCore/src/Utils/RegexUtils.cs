using System.Text.RegularExpressions;

namespace NorroTec.Core.Utils
{
    public static class RegexUtils
    {
        /// <summary>
        /// Check email
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        public static bool checkEmail(string email)
        {
            // Top-level domain parts must be 2 or 3 word characters, so longer ones such as
            // ".info" are rejected. A null email throws.
            return Regex.Match(email, @"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,3})+)$").Success;
        }
    }
}
