/*
 * Result of asking for an enrollment URL: a Url and Params, or an error text. IsError is true
 * whenever ErrorMessage is non-empty.
 */
namespace NorroTec.Core.Model
{
    public class EnrollUrl
    {
        public string Url { get; set; }
        public string Params { get; set; }
        public string ErrorMessage { get; set; }
        public bool IsError
        {
            get {
                return !string.IsNullOrEmpty(this.ErrorMessage);
            }
        }
    }
}
