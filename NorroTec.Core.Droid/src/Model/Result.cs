/*
 * Maps a generic reply holding a success flag and a message, declared partial.
 */
using System.Runtime.Serialization;

namespace NorroTec.Core.Model
{
    [DataContract]
    public partial class Result
    {
        [DataMember(Name = "success")]
        public bool Success { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }
    }
    
}
