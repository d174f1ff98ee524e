/*
 * Platform menu page that forwards both constructors, plain or with an IMenu delegate, to the
 * core.
 */
using Xamarin.Forms;
using CorePage = NorroTec.Core.Page;

namespace NorroTec.Page
{
    public partial class MenuPage : CorePage.MenuPage
    {
        public MenuPage() : base()
        {
            
        }

        public MenuPage(IMenu delegateMenu) : base(delegateMenu)
        {

        }
    }
}
