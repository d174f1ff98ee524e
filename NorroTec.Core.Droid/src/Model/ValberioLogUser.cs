/*
 * Data contract for a user record carrying ID, name, avatar URL, a manager user name and an
 * occupation description.
 */
using Newtonsoft.Json;
using NorroTec.Core.Enum;
using System;
using System.Runtime.Serialization;
using Xamarin.Forms.Internals;

namespace NorroTec.Core.Model {
    [DataContract]
    public class ValberioLogUser {
        [DataMember(Name = "UserId")]
        public int UserId { get; set; }

        [DataMember(Name = "UserName")]
        public string UserName { get; set; }

        [DataMember(Name = "AvatarUrl")]
        public string AvatarUrl { get; set; }

        [DataMember(Name = "UserNameManager")]
        public string UserNameManager { get; set; }

        [DataMember(Name = "OccupationDescription")]
        public string OccupationDescription { get; set; }

        /// <summary>
        /// True only when UserNameManager is neither null nor empty; for example, "" yields false.
        /// </summary>
        public bool ShowUserNameManager {
            get { return !String.IsNullOrEmpty(UserNameManager); }
        }
    }
}
