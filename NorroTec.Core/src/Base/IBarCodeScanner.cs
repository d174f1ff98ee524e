/*
 * Declares an asynchronous scan that yields its result as a string.
 */
using System.Threading.Tasks;

namespace NorroTec.Core.Base
{
    public interface IBarCodeScanner
    {
        Task<string> Scan();
    }
}
