/*
 * Declares a recorder with a file path and Initialize, Start and Stop calls.
 */
namespace NorroTec.Core.Interfaces
{
    public interface IRecordSound
    {
        string FilePath { get; set; }

        void Initialize();
        void Start();
        void Stop();
    }
}
