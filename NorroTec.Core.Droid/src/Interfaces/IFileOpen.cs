/*
 * Contract for opening a file given its path.
 */
namespace NorroTec.Core.Interfaces
{
   public interface IFileOpen
    {
        void OpenFile(string filePath);
    }
}
