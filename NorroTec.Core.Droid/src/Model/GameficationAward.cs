/*
 * Maps a gamification award from serialized data and derives its ranking label, image and tints
 * for the conquered and not-conquered states. PositionDescription reads TintText, so both of its
 * spans dim along with the rest of a non-conquered award.
 */
using NorroTec.Core.Base;
using System;
using System.Runtime.Serialization;
using Xamarin.Forms;
using NorroTec.Core.Resource;

namespace NorroTec.Core.Model
{
    [DataContract]
    public class GameficationAward
    {
        [DataMember(Name = "gameAwardID")]
        public int GameAwardID { get; set; }

        [DataMember(Name = "region")]
        public string Region { get; set; }

        [DataMember(Name = "rankingPosition")]
        public int RankingPosition { get; set; }

        [DataMember(Name = "imageBase64")]
        public string ImageBase64 { get; set; }

        [DataMember(Name = "conquested")]
        public bool Conquested { get; set; }

        [DataMember(Name = "Description")]
        public string Description { get; set; }

        [DataMember(Name = "TotalWinners")]
        public int TotalWinners { get; set; }

        [DataMember(Name = "Winners")]
        public string Winners { get; set; }

        /// <summary>
        /// Builds two spans: the bold position label with a trailing space, then the position and
        /// region. Example: RankingPosition 3 and Region "South" give "3º (South)" after the label.
        /// </summary>
        public FormattedString PositionDescription
        {
            get
            {
                var formattedString = new FormattedString();

                formattedString.Spans.Add(new Span
                {
                    Text = AppResource.GameficationAwardPosition + " ",
                    ForegroundColor = TintText,
                    FontAttributes = FontAttributes.Bold
                });

                formattedString.Spans.Add(new Span
                {
                    Text = $"{RankingPosition}º ({Region})",
                    ForegroundColor = TintText
                });

                return formattedString;
            }
        }

        /// <summary>
        /// Passes the Base64 text and "ic_awards.png" to Utility.BytesToImage.
        /// </summary>
        public ImageSource Image => Utility.BytesToImage(ImageBase64, "ic_awards.png");

        /// <summary>
        /// When not conquered, returns gray at half alpha to dim the image. Once conquered, returns
        /// transparent and leaves the image as is.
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

        /// <summary>
        /// Gray at 0.8 alpha when not conquered, black once conquered.
        /// </summary>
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
