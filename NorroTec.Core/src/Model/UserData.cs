using System;
using System.Runtime.Serialization;

namespace NorroTec.Core.Model
{
    /// <summary>
    /// The signed-in user as User/GetUserData returns it; the same record as ValberioLogUser.
    /// </summary>
    [DataContract]
    public class UserData : ValberioLogUser
    {
    }
}
