/*
 * Document kinds with lowercase names; the default value is none, 0.
 */
namespace NorroTec.Core.Enum
{
    public enum TypeDocument
    {
		  none,                     
		  article,
		  broadcast,
		  file,
		  media
    }
}
