/*
 * A summary of one game for the user: points, conquest count, rankings, registration and agreement
 * state, help links and an error text, all mapped by DataContract names. Computed properties add
 * labelled text, the mean ranking position and the inverse of UserIsRegistered.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Xamarin.Forms;

namespace NorroTec.Core.Model
{
    [DataContract]
    public class GameficationItem
    {
        [DataMember(Name = "gameID")]
        public int GameID { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "points")]
        public string Points { get; set; }

        [DataMember(Name = "hasRankings")]
        public bool HasRankings { get; set; }

        [DataMember(Name = "rankings")]
        public List<RankingsItem> Rankings { get; set; }

        [DataMember(Name = "conquests")]
        public int Conquests { get; set; }

        //
        // Descrição formatada do total de pontos conquistados
        //
        public string PointsDescription
        {
            get
            {
                // Points arrives as a string and is inserted without formatting, unlike the
                // numeric points on badges and objects.
                return $"{Resource.AppResource.Points}: {Points}";
            }
        }

        //
        // Descrição formatada do total de conquistas
        //
        public string ConquestsDescription
        {
            get
            {
                return $"{Resource.AppResource.Conquests}: {Conquests}";
            }
        }

        public double RankingAverage
        {
            get
            {
                // A null list and an empty list both give 0, so Average is never called on an
                // empty sequence. Positions 1 and 4 give 2.5.
                if (Rankings != null && Rankings.Count > 0)
                {
                    return Rankings.Average(item => { return item.Position; });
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


        public bool UserIsNotRegistered
        {
            get
            {
                // Always the opposite of UserIsRegistered.
                return !UserIsRegistered;
            }
        }
    }
}
