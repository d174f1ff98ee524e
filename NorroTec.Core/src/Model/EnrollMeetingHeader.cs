/*
 * A plain list of enrollment meetings with no members of its own.
 */
using System.Collections.Generic;


namespace NorroTec.Core.Model
{
    public class EnrollMeetingHeader : List<EnrollMeeting>
    {
    }
}
