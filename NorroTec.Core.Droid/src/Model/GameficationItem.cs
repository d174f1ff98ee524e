/*
 * Maps a game summary from serialized data, with labels for display. It covers points, conquest
 * count, rankings, registration and agreement state, help links and an error message.
 */
using NorroTec.Core.Resource;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace NorroTec.Core.Model
{
    [DataContract]
    public class GameficationItem
    {
        [DataMember(Name = "gameID")]
        public int GameID { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Kept as a string and printed as received in PointsDescription, with no numeric
        /// formatting.
        /// </summary>
        [DataMember(Name = "points")]
        public string Points { get; set; }

        [DataMember(Name = "hasRankings")]
        public bool HasRankings { get; set; }

        [DataMember(Name = "rankings")]
        public List<RankingsItem> Rankings { get; set; }

        [DataMember(Name = "conquests")]
        public int Conquests { get; set; }

        public string PointsDescription => $"{AppResource.Points}: {Points}";

        public string ConquestsDescription => $"{AppResource.Conquests}: {Conquests}";

        /// <summary>
        /// Mean of the Position values; a null or empty Rankings list gives 0. Example: positions
        /// 1, 3 and 5 average to 3.
        /// </summary>
        public double RankingAverage
        {
            get
            {
                if (Rankings != null && Rankings.Count > 0)
                {
                    return Rankings.Average(item => item.Position);
                }

                return 0;
            }
        }

        [DataMember(Name = "userIsRegistered")]
        public bool UserIsRegistered { get; set; }

        [DataMember(Name = "showAgreement")]
        public bool ShowAgreement { get; set; }

        [DataMember(Name = "urlAgreements")]
        public string UrlAgreements { get; set; }

        [DataMember(Name = "urlHelp")]
        public string UrlHelp { get; set; }

        [DataMember(Name = "errorMessage")]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Inverse of UserIsRegistered, for bindings that need the negated flag.
        /// </summary>
        public bool UserIsNotRegistered => !UserIsRegistered;
    }
}
