/*
 * Pairs a link id with its type, read from the "Type" member into the LinkType enum.
 */
using System;
using System.Runtime.Serialization;

namespace NorroTec.Core.Model
{
    [DataContract]
    public class NewsLink
    {
        [DataMember(Name = "ID")]
        public int ID { get; set; }

        [DataMember(Name = "Type")]
        public Enum.TypeNewsLink LinkType { get; set; }
    }
}
