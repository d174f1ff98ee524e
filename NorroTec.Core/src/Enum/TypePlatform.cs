/*
 * Platforms numbered 1 to 3; Android is an alias of android.
 */
using System;

namespace NorroTec.Core.Enum
{
    public enum TypePlatform
    {
        android = 1,
        ios = 2,
        wp = 3,
        Android = android
    }
}
