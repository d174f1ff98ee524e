/*
 * One row of a user ranking: position, user, points and whether the row is the current user. The
 * current user's row takes the app's customized home colours, read from CustomizationApp on each
 * access, while every other row is black on white.
 */
using System.Runtime.Serialization;
using Xamarin.Forms;

namespace NorroTec.Core.Model
{
    [DataContract]
    public class GameficationUserRanking
    {
        [DataMember(Name = "position")]
        public int Position { get; set; }

        [DataMember(Name = "userId")]
        public int UserId { get; set; }

        [DataMember(Name = "userName")]
        public string UserName { get; set; }

        [DataMember(Name = "points")]
        public decimal Points { get; set; }

        [DataMember(Name = "isMe")]
        public bool IsMe { get; set; }

        public Color BackgroundColor
        {
            get
            {
                if (!IsMe) return Color.White;
                return Core.Base.CustomizationApp.GetCustomization().HomeBackgroundColor;
            }
        }

        public Color TextColor
        {
            get
            {
                if (!IsMe) return Color.Black;
                return Core.Base.CustomizationApp.GetCustomization().HomeTextColor;
            }
        }
    }
}
