/*
 * A meeting entry mapped by DataContract names, with the event date kept as a raw string, plus
 * subject, course, tooltip, image, message and link.
 */
using System.Runtime.Serialization;

namespace NorroTec.Core.Model
{
    [System.Runtime.Serialization.DataContract]
    public class Meeting
    {
        [DataMember(Name = "ID")]
        public int ID { get; set; }

        [DataMember(Name = "EventDate")]
        public string EventDate { get; set; }

        [DataMember(Name = "Subject")]
        public string Subject { get; set; }

        [DataMember(Name = "Course")]
        public string Course { get; set; }

        [DataMember(Name = "ToolTip")]
        public string ToolTip { get; set; }

        [DataMember(Name = "ImageUrl")]
        public string ImageUrl { get; set; }

        [DataMember(Name = "Message")]
        public string Message { get; set; }

        [DataMember(Name = "Url")]
        public string Url { get; set; }

        //
        // Curso + componente
        //
        public string Description
        {
            get
            {
                // String concatenation turns a null Course or Subject into empty text, so a
                // missing course yields " - Subject".
                return this.Course + " - " + this.Subject;
            }
        }
    }
}
