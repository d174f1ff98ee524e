/*
 * Supplies the page shown for a notification's content. GetInstance builds a plain instance unless
 * the shared controller reports a custom one, which it then asks to build with the page.
 */
using NorroTec.Core.Base;
using Xamarin.Forms;

namespace NorroTec.Core.PushNotificationApp
{
    public class DefineCustomPage
    {
        private static InstancesController<DefineCustomPage> ictrl = new InstancesController<DefineCustomPage>();

        protected ContentPageBase page;

        public static DefineCustomPage GetInstance(ContentPageBase page)
        {
            if (!ictrl.HasCustom())
            {
                return new DefineCustomPage(page);
            }
            else
            {
                return ictrl.GetInstance(0, page);
            }
        }

        [IoCConstructor(0)]
        protected DefineCustomPage(ContentPageBase page)
        {
            this.page = page;
        }

        /// <summary>
        /// Returns null here, so callers get no page unless a subclass overrides this.
        /// </summary>
        public virtual Xamarin.Forms.Page GetPage(string notificationContent)
        {
            return null;
        }
       
    }


}
