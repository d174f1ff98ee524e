/*
 * Attachment kinds, numbered implicitly from Text = 0 to File = 4.
 */
namespace NorroTec.Core.Enum
{
    public enum AttachmentTypeEnum
    {
        Text,
        Sound,
        Photo,
        Video,
        File
    }
}
