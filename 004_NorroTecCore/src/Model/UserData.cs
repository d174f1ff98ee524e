using System;
using System.Runtime.Serialization;

namespace NorroTec.Core.Model
{
    /// <summary>
    /// The signed-in user as User/GetUserData returns it; kept in Settings.User.
    /// </summary>
    [DataContract]
    public class UserData
    {
        [DataMember(Name = "UserId")]
        public int UserId { get; set; }

        [DataMember(Name = "UserName")]
        public string UserName { get; set; }

        [DataMember(Name = "AvatarUrl")]
        public string AvatarUrl { get; set; }

        [DataMember(Name = "OccupationDescription")]
        public string OccupationDescription { get; set; }

        [DataMember(Name = "UserNameManager")]
        public string UserNameManager { get; set; }
    }
}
