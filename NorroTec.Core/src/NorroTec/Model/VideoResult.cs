/*
 * Outcome of a video upload: success flag, error message and server file identifier.
 */
namespace NorroTec.Model
{
    public class VideoResult
    {
        public bool Success { get; set; }

        public string ErrorMessage { get; set; }

        public string FileGuid { get; set; }
    }
}
