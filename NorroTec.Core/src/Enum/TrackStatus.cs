/*
 * Track states numbered Enrolled 0 through Expired 8, with History at 99.
 */
using System;

namespace NorroTec.Core.Enum
{
    public enum TrackStatus
    {
        Enrolled = 0,
        Available,
        Approved,
        Reproved,
        AwaitingApproval,
        WaitingServiceReopen,
        WaitingServiceCreateNew,
        Canceled,
        Expired,
        History = 99
    }
}
