/*
 * An award in a gamification game, mapped by DataContract member names, with ranking position,
 * region, base64 image and whether the user has won it. Member names are matched exactly, so the
 * last three members use capitalised keys, unlike the others. Tint and TintText switch on
 * Conquested to give awards not yet won a greyed look, and PositionDescription colours its text
 * with TintText.
 */
using System.Runtime.Serialization;
using Xamarin.Forms;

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

        //
        // Descrição resumida da premiação
        //
        [DataMember(Name = "Description")]
        public string Description { get; set; }

        //
        // Total de premiados
        //
        [DataMember(Name = "TotalWinners")]
        public int TotalWinners { get; set; }

        //
        // Lista resumida de usuários premiados
        //
        [DataMember(Name = "Winners")]
        public string Winners { get; set; }

        //
        // Descrição da posição
        //
        public FormattedString PositionDescription
        {
            get
            {
                // Builds a new two-span string on every read: a bold position label, then text
                // such as "3º (South)". Both spans use TintText, so an award not yet won reads
                // grey.
                return new FormattedString
                {
                    Spans =
                    {
                        new Span { Text = $"{ Resource.AppResource.GameficationAwardPosition } ", ForegroundColor = TintText, FontAttributes = FontAttributes.Bold },
                        new Span { Text = $"{ RankingPosition }º ({Region})", ForegroundColor = TintText }
                    }
                };
            }
        }
               
        //
        // Image
        //
        public ImageSource Image
        {
            get
            {
                return NorroTec.Core.Base.Utility.BytesToImage(ImageBase64, "ic_awards.png");
            }
        }

        public Color Tint
        {
            get
            {
                if (Conquested)
                {
                    // A transparent tint leaves a won award's image unchanged. Otherwise the tint
                    // is grey with its alpha multiplied by 0.5, which dims the image.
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
                    // Text for an award not yet won is grey at 0.8 alpha, stronger than the 0.5
                    // image tint.
                    return Color.Gray.MultiplyAlpha(0.8);
                }
            }
        }
    }
}
