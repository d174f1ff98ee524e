/*
 * Data contract for a mobile user's profile: name, email, user name, password, personal and
 * address details, phone, education degree, an affiliation flag, avatar URL and two counters. Each
 * property is serialized under the camel-case name given in its DataMember attribute, so that
 * attribute name, not the property name, must match the payload key.
 */
using Newtonsoft.Json;
using NorroTec.Core.Base;
using NorroTec.Core.Enum;
using NorroTec.Core.Resource;
using System;
using System.Runtime.Serialization;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace NorroTec.Core.Model {
    [DataContract]
    public class UserMobile {
        [DataMember(Name = "name")]
        public string Name { get; set; }
        [DataMember(Name = "email")]
        public string Email { get; set; }
        [DataMember(Name = "userName")]
        public string UserName { get; set; }
        [DataMember(Name = "cpf")]
        public string Cpf { get; set; }
        [DataMember(Name = "password")]
        public string Password { get; set; }
        /// <summary>
        /// The only nullable value-type field here, so a birthDate that is absent or null stays
        /// null rather than becoming DateTime.MinValue.
        /// </summary>
        [DataMember(Name = "birthDate")]
        public DateTime? BirthDate { get; set; }
        [DataMember(Name = "gender")]
        public string Gender { get; set; }
        [DataMember(Name = "state")]
        public string State { get; set; }
        [DataMember(Name = "city")]
        public string City { get; set; }
        [DataMember(Name = "cep")]
        public string Cep { get; set; }
        [DataMember(Name = "address")]
        public string Address { get; set; }
        [DataMember(Name = "areaCode")]
        public string AreaCode { get; set; }
        [DataMember(Name = "phone")]
        public string Phone { get; set; }
        [DataMember(Name = "educationDegree")]
        public string EducationDegree { get; set; }
        [DataMember(Name = "isAffilitated")]
        public bool IsAffilitated { get; set; }
        [DataMember(Name = "avatarUrl")]
        public string AvatarUrl { get; set; }
        /// <summary>
        /// Plain counts; when the key is absent, this and AssessmentPending keep their default of
        /// 0.
        /// </summary>
        [DataMember(Name = "notificationQuantity")]
        public int NotificationQuantity { get; set; }
        [DataMember(Name = "assessmentPending")]
        public int AssessmentPending { get; set; }
    }
}
