/*
 * Numbers file kinds from Audio (0) to Video (3), with Other as -1.
 */
using System;

namespace NorroTec.Core.Enum
{
    public enum FileTypeEnum
    {
         Audio = 0,
         Image = 1,
         Pdf = 2,
         Video = 3,
         Other = -1
    }
}
