/*
 * Platforms numbered from 1, so the default 0 names no member.
 */
namespace NorroTec.Core.Enum
{
    public enum TypePlatform
    {
        android = 1,
        ios = 2,
        wp = 3
    }
}
