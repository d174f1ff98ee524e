/*
 * Status values INPROGRESS = 0, DONE = 1, NOT_DONE = 2; the default is INPROGRESS.
 */
namespace NorroTec.Core.Enum
{
    public enum TypeGameficationObjectStatus
    {
        INPROGRESS,
        DONE,
        NOT_DONE
    }
}
