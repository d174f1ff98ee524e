/*
 * Data contract for one video document's details, read from the GetVideoDetail JSON response. Each
 * DataMember name must match the JSON key exactly, such as "documentID".
 */
using System.Runtime.Serialization;

namespace NorroTec.Model
{
    [DataContract]
    public class VideoDetail
    {
        [DataMember(Name = "documentID")]
        public int DocumentID { get; set; }

        [DataMember(Name = "mediaServerId")]
        public int MediaServerId { get; set; }

        [DataMember(Name = "documentTitle")]
        public string DocumentTitle { get; set; }

        [DataMember(Name = "mediaTime")]
        public string MediaTime { get; set; }

        [DataMember(Name = "thumbnailUrl")]
        public string ThumbnailUrl { get; set; }

        /// <summary>
        /// Nullable, so a missing or null rating can be represented.
        /// </summary>
        [DataMember(Name = "rating")]
        public decimal? Rating { get; set; }
    }
}
