using System.Text.RegularExpressions;

namespace NorroTec.Core.Utils
{
    public static class RegexUtils
    {
        public static bool checkEmail(string email)
        {
            // The top-level domain part must be at least two word characters per segment, so a
            // four-letter ending such as ".info" is accepted.
            string regex = @"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$";  
            Match match = Regex.Match(email, regex);  
            return match.Success;

        }  
    }
}
