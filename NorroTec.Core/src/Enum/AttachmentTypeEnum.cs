/*
 * Numbers the kinds of attachment, from Text (0) through File (4).
 */
using System;

namespace NorroTec.Core.Enum
{
    public enum AttachmentTypeEnum
    {
        Text =0,
        Sound = 1,
        Photo = 2,
        Video = 3,
        File = 4
    }
}
