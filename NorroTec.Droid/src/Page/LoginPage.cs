/*
 * Platform login page whose two constructors pass straight through to the core login page, one
 * with no arguments and one with an ILogin delegate.
 */
using Xamarin.Forms;

using CoreData = NorroTec.Core.Data;
using CorePage = NorroTec.Core.Page;

using Plugin.FirebasePushNotification;
using NorroTec.Core.Page;
using NorroTec.Core.Base;

namespace NorroTec.Page
{
    public partial class LoginPage : CorePage.LoginPage
    {
        public LoginPage(): base()
        {
            
        }

        public LoginPage(ILogin delegateLogin) : base(delegateLogin)
        {

        }
    }
}
