/*
 * Contract with two actions: show the main page, and log out.
 */
namespace NorroTec.Core.Page
{
    public interface ILogin
    {
        void ShowMainPage();
        void Logout();
    }
}
