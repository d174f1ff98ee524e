using System.Text.RegularExpressions;

namespace NorroTec.Core.Utils
{
    public static class RegexUtils
    {
        public static bool checkEmail(string email)
        {
            // The top-level domain part must be two or three word characters per segment, so a
            // four-letter ending such as ".info" fails the match.
            string regex = @"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,3})+)$";  
            Match match = Regex.Match(email, regex);  
            return match.Success;

        }  
    }
}
