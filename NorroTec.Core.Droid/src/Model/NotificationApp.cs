/*
 * Holds one app notification read through a data contract, parsing its post date text and exposing
 * display values such as bold text while it has not been clicked.
 */
using System;
using System.Runtime.Serialization;
using NorroTec.Core.Enum;
using NorroTec.Core.Font;
using Xamarin.Forms;

namespace NorroTec.Core.Model
{
    [DataContract]
    public class NotificationApp
    {
        [DataMember(Name = "index")]
        public int Index { get; set; }
        [DataMember(Name = "id")]
        public int ID { get; set; }
        [DataMember(Name = "postDate")]
        public string PostDateStr
        {
            get { return string.Empty; }
            set { PostDate = DateTime.Parse(value); }
        }
        public DateTime PostDate { get; set; }
        [DataMember(Name = "senderName")]
        public string SenderName { get; set; }
        [DataMember(Name = "subject")]
        public string Subject { get; set; }
        [DataMember(Name = "content")]
        public string Content { get; set; }
        [DataMember(Name = "isClicked")]
        public bool IsClicked { get; set; }
        public FontAttributes NotRead => !IsClicked ? FontAttributes.Bold : FontAttributes.None;
        public string ContentFormatted => Content;
    }
}
