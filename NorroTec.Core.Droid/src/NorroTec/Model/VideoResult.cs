/*
 * VideoResult is built by ApiVideo.SendVideo from each upload response, or from a caught
 * exception. VideoDetail is deserialized from GetVideoDetail's JSON, and its DataMember names map
 * the camelCase keys, such as "documentID", onto the properties.
 */
namespace NorroTec.Model {
    
    public class VideoResult {
        
        public bool Success { get; set; }
        
        public string ErrorMessage { get; set; }
        
        public string FileGuid { get; set; }
    }
    
    [System.Runtime.Serialization.DataContractAttribute()]
    public class VideoDetail {
        
        [System.Runtime.Serialization.DataMemberAttribute(Name = @"documentID")]
        public int DocumentID { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name = @"mediaServerId")]
        public int MediaServerId { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name = @"documentTitle")]
        public string DocumentTitle { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name = @"mediaTime")]
        public string MediaTime { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name = @"thumbnailUrl")]
        public string ThumbnailUrl { get; set; }
        
        /// <summary>
        /// Nullable, so a missing or null rating stays null instead of becoming 0.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Name = @"rating")]
        public decimal? Rating { get; set; }
    }
}
