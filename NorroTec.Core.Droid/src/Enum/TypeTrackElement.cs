/*
 * Track element kinds, from Course = 0 to SubTrack = 3; the default is Course.
 */
namespace NorroTec.Core.Enum
{
    public enum TypeTrackElement
    {
        Course,
        Document,
        Track,
        SubTrack
    }
}
