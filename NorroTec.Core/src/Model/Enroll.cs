/*
 * Carries an enrollment id, an error flag and its message.
 */
namespace NorroTec.Core.Model
{
    public class Enroll
    {
        public int EnrollID { get; set; }
        public bool IsError { get; set; }
        public string ErrorMessage { get; set; }
    }
}
