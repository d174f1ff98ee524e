/*
 * Platform home page that only forwards to the core constructors, either with no arguments or with
 * an IHomePage delegate.
 */
using CorePage = NorroTec.Core.Page;

using CoreManager = NorroTec.Core.Base.Manager;
using CoreData = NorroTec.Core.Data;
using CoreModel = NorroTec.Data.Model;


namespace NorroTec.Page
{
    public partial class HomePage : CorePage.HomePage
    {
        public HomePage() : base()
        {
            
        }

        public HomePage(IHomePage delegateHomePage) : base(delegateHomePage)
        {

        }
    }
}
