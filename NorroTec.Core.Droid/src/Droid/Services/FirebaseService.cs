using Firebase.Messaging;
using NorroTec.Core.Droid.Services;
using NorroTec.Core.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(FirebaseService))]
namespace NorroTec.Core.Droid.Services
{
    /// <summary>
    /// The device's Firebase push token.
    /// </summary>
    public class FirebaseService : IFirebase
    {
        /// <summary>
        /// Returns the registration token from the Firebase Messaging singleton.
        /// </summary>
        public string GetToken()
        {
            return FirebaseMessaging.Instance.GetToken();
        }
    }
}
