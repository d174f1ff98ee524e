/*
 * Maps the reply to a video publish request: a success flag, a file GUID string and an error
 * message.
 */
using System.Runtime.Serialization;

namespace NorroTec.Core.Model
{
    [DataContract]
    public class PublishVideoResult
    {
        [DataMember(Name = "success")]
        public bool Success { get; set; }

        [DataMember(Name = "fileGuid")]
        public string FileGuid { get; set; }

        [DataMember(Name = "errorMessage")]
        public string ErrorMessage { get; set; }
    }

}
