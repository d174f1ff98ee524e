/*
 * Document kinds 0 to 4; Broadcast and Student are aliases sharing the values 2 and 4.
 */
using System;

namespace NorroTec.Core.Enum
{
    public enum TypeDocument
    {
        none = 0,
        article = 1,
        broadcast = 2,
        file = 3,
        media = 4,
        Broadcast = broadcast,
        Student = media
    }
}
