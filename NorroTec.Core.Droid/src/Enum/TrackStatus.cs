/*
 * Track statuses with explicit values 0 to 8; History sits apart at 99, leaving a gap.
 */
namespace NorroTec.Core.Enum
{
    public enum TrackStatus
    {
        Enrolled = 0,
        Available = 1,
        Approved = 2,
        Reproved = 3,
        AwaitingApproval = 4,
        WaitingServiceReopen = 5,
        WaitingServiceCreateNew = 6,
        Canceled = 7,
        Expired = 8,

        History = 99
    }
}
