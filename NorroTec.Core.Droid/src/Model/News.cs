/*
 * Holds one news article read through a data contract, turning its date text into a DateTime. It
 * also derives display values: whether a cover image exists, its image source, and a five-glyph
 * Font Awesome star row for the rating.
 */
using System;
using NorroTec.Core.Base;
using NorroTec.Core.Font;
using System.Runtime.Serialization;
using Xamarin.Forms;
using static Xamarin.Forms.Color;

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
        public string PublishDateStr {
            get { return string.Empty; }
            set { PublishDate = DateTime.Parse(value); }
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
        
        /// <summary>
        /// True for any non-null URL, an empty string included.
        /// </summary>
        public bool CoverImageVisibilty => CoverImageUrl != null;
        public ImageSource CoverImage => CoverImageVisibilty ? ImageUtility.Source(CoverImageUrl) : null as ImageSource;
        /// <summary>
        /// Builds five glyphs. Every position up to the whole part gets a full star. The next
        /// position gets a half star only when the fraction is from 0.5 to 0.9, and the rest get
        /// empty stars. For 3.5 that is full, full, full, half, empty. For 3.2 or 3.95 the fourth
        /// star is empty.
        /// </summary>
        public string RatingDescription
        {
            get
            {
                var rating = new System.Text.StringBuilder();
                for (int i = 1; i <= 5; i++)
                {
                    decimal integer = Math.Truncate(this.Rating);
                    decimal faction = (this.Rating - integer);
                    
                    rating.Append((i <= integer) ? FontAwesome.FAStar : ((i - faction) <= Rating && faction <= 0.9m) ? FontAwesome.FAStarHalfO : FontAwesome.FAStarO);
                }

                return rating.ToString();
            }
        }
    }
}
