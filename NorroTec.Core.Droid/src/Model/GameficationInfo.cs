/*
 * Payload for one game: its id and name, and start and finish dates kept as raw strings without
 * parsing. It also carries the lists of objects, badges and awards that GameficationObject,
 * GameficationBadge and GameficationAward map.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace NorroTec.Core.Model
{
    [DataContract]
    public class GameficationInfo
    {
        [DataMember(Name = "gameID")]
        public int GameID { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "startDate")]
        public string StartDate { get; set; }

        [DataMember(Name = "finishDate")]
        public string FinishDate { get; set; }

        [DataMember(Name = "objects")]
        public List<GameficationObject> Objects { get; set; }

        [DataMember(Name = "badges")]
        public List<GameficationBadge> Badges { get; set; }

        [DataMember(Name = "awards")]
        public List<GameficationAward> Awards { get; set; }
    }
}
