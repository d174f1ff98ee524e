/*
 * A badge in a gamification game, mapped by DataContract member names, with points, group,
 * creation date, base64 image and conquest state. CreatedDate has no DataMember of its own and is
 * filled only through CreatedDateStr, whose setter parses the incoming "createdDate" text. Display
 * properties format the points and the date and grey out unconquered badges in the same way as
 * awards.
 */
using System;
using System.Runtime.Serialization;
using Xamarin.Forms;

namespace NorroTec.Core.Model
{
    [DataContract]
    public class GameficationBadge
    {        
[DataMember(Name = "gameID")]
        public int GameID { get; set; }
        
        [DataMember(Name = "gameBadgeID")]
        public int GameBadgeID { get; set; }

        [DataMember(Name = "group")]
        public int Group { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "points")]
        public double Points { get; set; }

        //
        // CreatedDate
        //
        [DataMember(Name = "createdDate")]
        public string CreatedDateStr
        {
            // Reading always gives an empty string, because the value is kept only in CreatedDate.
            // DateTime.Parse follows the current culture and throws on null or unparseable text,
            // which stops deserialization of the badge.
            get { return string.Empty; }
            set { this.CreatedDate = DateTime.Parse(value); }
        }

        public DateTime CreatedDate { get; set; }

        [DataMember(Name = "imageBase64")]
        public string ImageBase64 { get; set; }
        
        [DataMember(Name = "conquested")]
        public bool Conquested { get; set; }

        [DataMember(Name = "totalBadges")]
        public int TotalBadges { get; set; }

        [DataMember(Name = "isGrouped")]
        public bool IsGrouped { get; set; }


        public string PointsDescription
        {
            get
            {
                // N2 always shows two decimals in the current culture, so 12.5 becomes "12.50".
                return $"{Resource.AppResource.Points}: {Points.ToString("N2")}";
            }
        }

        public string ConquestDescription
        {
            get
            {
                // The date appears only for conquered badges that are not grouped. It uses
                // DateTime's default culture formatting, which shows both date and time.
                if (Conquested && !IsGrouped)
                    return $"{Resource.AppResource.ConquestDate}: {this.CreatedDate}";

                return string.Empty;
            }
        }

        //
        // Image
        //
        public ImageSource Image
        {
            get
            {
                return NorroTec.Core.Base.Utility.BytesToImage(ImageBase64, "ic_badge.png");
            }
        }

        public Color Tint
        {
            get
            {
                if(Conquested)
                {
                    return Color.Transparent;
                } 
                else
                {
                    return Color.Gray.MultiplyAlpha(0.5);
                }
            }
        }

        public Color TintText
        {
            get
            {
                if (Conquested)
                {
                    return Color.Black;
                }
                else
                {
                    return Color.Gray.MultiplyAlpha(0.8);
                }
            }
        }
    }
}
