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
            // Top-level domain parts must be at least 2 word characters, so longer ones such as
            // ".info" are accepted. A null email throws.
            return Regex.Match(email, @"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$").Success;
        }
    }
}
