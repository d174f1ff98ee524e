/*
 * Contract that returns a token string synchronously from GetToken.
 */
using Xamarin.Forms;

namespace NorroTec.Core.Interfaces
{
    public interface IFirebase
    {
        string GetToken();
    }
}
