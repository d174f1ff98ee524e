/*
 * QR code kinds from Invalid (-1) and None (0) up to Custom (6).
 */
using System;

namespace NorroTec.Core.Enum
{
    public enum TypeQRCode
    {
        Invalid = -1,
        None = 0,
        Course = 1,
        Document = 2,
        Presence = 3,
        Miles = 4,
        Game = 5,
        Custom = 6
    }
}
