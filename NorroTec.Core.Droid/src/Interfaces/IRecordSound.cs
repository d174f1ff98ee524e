/*
 * Sound recording contract with a settable FilePath and Initialize, Start and Stop calls.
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
