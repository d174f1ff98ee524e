/*
 * Declares two page actions: showing the main page and logging out.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Model;

namespace NorroTec.Core.Page
{
    public interface ILogin
    {
        void ShowMainPage();
        void Logout();
    }
}
