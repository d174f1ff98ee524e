/*
 * Menu action kinds numbered from 1, so the default 0 names no member.
 */
using System;

namespace NorroTec.Core.Enum
{
    public enum TypeMenuAction
    {
		 openScreen= 1,
		 exit= 2,
		 custom= 3,
    }
}
