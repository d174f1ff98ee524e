/*
 * Data contract for a mobile user's profile. Each property is serialized under the key given in
 * its DataMember name rather than under its C# name.
 */
using System;
using System.Runtime.Serialization;

namespace NorroTec.Core.Model
{
    [DataContract]
    public class UserMobile
    {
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
        /// Nullable, so an absent birth date stays null instead of becoming DateTime.MinValue.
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

        /// <summary>
        /// The key keeps this exact spelling, so correcting the property or the key changes the
        /// serialized name.
        /// </summary>
        [DataMember(Name = "isAffilitated")]
        public bool IsAffilitated { get; set; }

        [DataMember(Name = "avatarUrl")]
        public string AvatarUrl { get; set; }

        /// <summary>
        /// This count and AssessmentPending are plain ints and read as 0 when the payload omits
        /// them.
        /// </summary>
        [DataMember(Name = "notificationQuantity")]
        public int NotificationQuantity { get; set; }
        [DataMember(Name = "assessmentPending")]
        public int AssessmentPending { get; set; }
    }
}
