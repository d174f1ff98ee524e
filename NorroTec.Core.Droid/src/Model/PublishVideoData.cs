/*
 * Carries the title, description and keywords given for a video to publish.
 */
namespace NorroTec.Core.Model
{
    public class PublishVideoData
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string Keywords { get; set; }
        public PublishVideoData()
        {
        }
    }
    
}
