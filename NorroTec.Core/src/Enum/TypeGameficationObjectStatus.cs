/*
 * Progress states of a gamification object: 0 in progress, 1 done, 2 not done.
 */
using System;

namespace NorroTec.Core.Enum
{
    public enum TypeGameficationObjectStatus
    {
        INPROGRESS = 0,
        DONE = 1,
        NOT_DONE = 2
    }
}
