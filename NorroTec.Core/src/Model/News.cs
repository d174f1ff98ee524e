/*
 * A news article mapped by DataContract names, with display helpers for the cover image and the
 * rating. PublishDate is filled only through PublishDateStr, and Rating drives a five-glyph star
 * string.
 */
using System;
using System.Runtime.Serialization;
using Xamarin.Forms;

namespace NorroTec.Core.Model
{
    [DataContract]
    public class News
    {
        [DataMember(Name = "NewsArticleId")]
        public int NewsArticleId { get; set; }

        [DataMember(Name = "Category")]
        public string Category { get; set; }

        [DataMember(Name = "Title")]
        public string Title { get; set; }

        [DataMember(Name = "AuthorName")]
        public string AuthorName { get; set; }

        [DataMember(Name = "PublishDate")]
        public string PublishDateStr 
        {
            // Reading returns an empty string. The setter parses with the current culture and
            // throws on null or unparseable input, which aborts deserialization of the article.
            get { return string.Empty; }
            set { this.PublishDate = DateTime.Parse(value); } 
        }

        public DateTime PublishDate { get; set; }

        [DataMember(Name = "Rating")]
        public decimal Rating { get; set; }

        [DataMember(Name = "Hits")]
        public int Hits { get; set; }

        [DataMember(Name = "Comments")]
        public int Comments { get; set; }

        [DataMember(Name = "CoverImageUrl")]
        public string CoverImageUrl { get; set; }

        //
        // Informa se a imagem de capa deve ser exibida
        //
        public bool CoverImageVisibilty
        {
            get
            {
                // Any non-null URL counts as visible, including an empty string.
                return this.CoverImageUrl != null;
            }
        }

        //
        // Image
        //
        public ImageSource CoverImage
        {
            get
            {
                // Without a URL the property returns null, with no placeholder image.
                if (!this.CoverImageVisibilty)
                    return null;

                return NorroTec.Core.Base.ImageUtility.Source(CoverImageUrl);
            }
        }

        //
        // Retorna a descrição com os simbolos de estrelas preenchidas de acordo com a avalização
        //
        public string RatingDescription
        {
            get {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                // Always yields exactly five glyphs. Positions up to the whole part get full
                // stars, and the next position gets a half star only when the fraction is between
                // 0.5 and 0.9 inclusive. A rating of 3.5 gives three full, one half and one empty
                // star, while 3.2 gives three full and two empty.
                for (int i = 1; i <= 5; i++)
                {
                    decimal wholeValue = Math.Truncate(this.Rating), decimalValue = this.Rating - wholeValue;

                    if (i <= wholeValue)
                        sb.Append(Font.FontAwesome.FAStar);
                    else if (((i - decimalValue) <= this.Rating) && (decimalValue <= 0.9M))
                        sb.Append(Font.FontAwesome.FAStarHalfO);
                    else
                        sb.Append(Font.FontAwesome.FAStarO);
                }

                return sb.ToString();
            }
        }
    }
}
