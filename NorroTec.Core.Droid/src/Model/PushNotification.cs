/*
 * Holds a push notification registration: device token, platform, active flag and tag.
 */
using NorroTec.Core.Enum;

namespace NorroTec.Core.Model
{
    public class PushNotification
    {
        public string Token { get; set; }
        public TypePlatform Platform { get; set; }
        public bool IsActive { get; set; }
        public string Tag { get; set; }
    }
}
