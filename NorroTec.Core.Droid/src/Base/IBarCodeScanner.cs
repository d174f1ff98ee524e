/*
 * Contract for an asynchronous scan whose task completes with a string result.
 */
using System.Threading.Tasks;

namespace NorroTec.Core.Base
{
    public interface IBarCodeScanner
    {
        
        Task<string> Scan();
    }
}
