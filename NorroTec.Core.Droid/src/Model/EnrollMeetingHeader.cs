/*
 * Group of meetings for a grouped list; it adds nothing to List<EnrollMeeting>.
 */
using System.Collections.Generic;

namespace NorroTec.Core.Model
{
    public class EnrollMeetingHeader : List<EnrollMeeting>
    {
    }
}
