/*
 * QR code kinds: Invalid is -1, so None is 0, the default, and Custom is 6.
 */
namespace NorroTec.Core.Enum
{
    public enum TypeQRCode
    {
        Invalid = -1,
        None,
        Course,
        Document,
        Presence,
        Miles,
        Game,
        Custom
    }
}
