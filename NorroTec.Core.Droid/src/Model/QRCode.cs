/*
 * Holds the outcome of reading a QR code: its type and content, whether the read succeeded, and a
 * failure message.
 */
using System;
using NorroTec.Core.Base;
using NorroTec.Core.Enum;
using System.Runtime.Serialization;

namespace NorroTec.Core.Model
{
    [DataContract]
    public class QRCode
    {
        [DataMember(Name = "type")]
        public string TypeStr
        {
            get { return string.Empty; }
            set { Type = Utility.ValEnum<TypeQRCode>(typeof(TypeQRCode), value, TypeQRCode.None); }
        }
        public TypeQRCode Type { get; set; }
        [DataMember(Name = "content")]
        public string Content { get; set; }
        [DataMember(Name = "readSuccess")]
        public bool ReadSuccess { get; set; }
        [DataMember(Name = "failMessage")]
        public string FailMessage { get; set; }
    }
}
