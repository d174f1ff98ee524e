/*
 * Maps a gamification badge from serialized data and parses its creation date through a string
 * hook. It derives points and conquest text, an image and tints, and the tints mirror
 * GameficationAward.
 */
using NorroTec.Core.Base;
using System;
using System.Runtime.Serialization;
using Xamarin.Forms;
using NorroTec.Core.Resource;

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

        /// <summary>
        /// DateTime.Parse runs on the incoming text with the current culture and throws on null or
        /// unparseable input. The getter returns an empty string, so CreatedDate carries the value.
        /// </summary>
        [DataMember(Name = "createdDate")]
        public string CreatedDateStr { get { return string.Empty; } set { CreatedDate = DateTime.Parse(value); } }

        public DateTime CreatedDate { get; set; }

        [DataMember(Name = "imageBase64")]
        public string ImageBase64 { get; set; }

        [DataMember(Name = "conquested")]
        public bool Conquested { get; set; }

        [DataMember(Name = "totalBadges")]
        public int TotalBadges { get; set; }

        [DataMember(Name = "isGrouped")]
        public bool IsGrouped { get; set; }

        /// <summary>
        /// N2 keeps two decimals: 12.5 shows as "12.50" in cultures that use a dot.
        /// </summary>
        public string PointsDescription => $"{AppResource.Points}: {Points.ToString("N2")}";

        /// <summary>
        /// Shown only for a conquered badge that is not grouped. CreatedDate uses the default
        /// DateTime format of the current culture, which includes both date and time.
        /// </summary>
        public string ConquestDescription
        {
            get
            {
                if (Conquested && IsGrouped == false)
                {
                    return $"{AppResource.ConquestDate}: {CreatedDate}";
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Same image handling as the award, with "ic_badge.png" as the second argument.
        /// </summary>
        public ImageSource Image => Utility.BytesToImage(ImageBase64, "ic_badge.png");

        /// <summary>
        /// Gray at half alpha when not conquered, transparent once conquered.
        /// </summary>
        public Color Tint
        {
            get
            {
                if (Conquested == false)
                {
                    Color color = Color.Gray;
                    return color.MultiplyAlpha(0.5);
                }

                return Color.Transparent;
            }
        }

        public Color TintText
        {
            get
            {
                if (Conquested == false)
                {
                    Color color = Color.Gray;
                    return color.MultiplyAlpha(0.8);
                }

                return Color.Black;
            }
        }
    }
}
