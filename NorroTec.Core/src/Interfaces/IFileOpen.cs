/*
 * Declares one method that opens the file at a given path.
 */
namespace NorroTec.Core.Interfaces
{
    public interface IFileOpen
    {
        void OpenFile(string filePath);
    }
}
