/*
 * Menu action kinds numbered 1 to 3, with no zero member.
 */
using System;

namespace NorroTec.Core.Enum
{
   public  enum TypeMenuAction
    {
        openScreen=1,
        exit=2,
        custom=3 
    }
}
