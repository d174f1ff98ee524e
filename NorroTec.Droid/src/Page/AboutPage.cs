/*
 * Platform about page that adds nothing to the core about page.
 */
using CorePage = NorroTec.Core.Page;

namespace NorroTec.Page
{
    public partial class AboutPage : CorePage.AboutPage
    {
        public AboutPage() : base()
        {
            
        }
    }
}
