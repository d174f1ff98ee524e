/*
 * Track element kinds 0 to 3, which ApiTrack sends as their integer.
 */
using System;

namespace NorroTec.Core.Enum
{
    public enum TypeTrackElement
    {
        Course = 0,
        Document,
        Track,
        SubTrack
    }
}
