/*
 * A NavigationPage subclass that only passes the root page to the base constructor.
 */
using Xamarin.Forms;

namespace NorroTec.Core.Custom
{
    public class NavigationPageCustom : NavigationPage
    {
        public NavigationPageCustom(Xamarin.Forms.Page page) : base(page)
        {
        }
    }
}
