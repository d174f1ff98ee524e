/*
 * File categories: Audio through Video are 0 to 3, and Other is -1.
 */
namespace NorroTec.Core.Enum
{
    public enum FileTypeEnum {
        Audio, Image, Pdf, Video, Other = -1
    };
}
