/*
 * Data contract for one ranking row: position, user ID, user name, points and the isMe flag. Two
 * computed colors use the app customization's home background and text colors for the row flagged
 * isMe, and white background with black text for every other row.
 */
using Newtonsoft.Json;
using NorroTec.Core.Base;
using NorroTec.Core.Font;
using System.Runtime.Serialization;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace NorroTec.Core.Model {
    [DataContract]
    public class GameficationUserRanking {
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
            get { return IsMe ? CustomizationApp.GetCustomization().HomeBackgroundColor : Color.White; }
        }

        public Color TextColor
        {
            get { return IsMe ? CustomizationApp.GetCustomization().HomeTextColor : Color.Black; }
        }
    }
}
