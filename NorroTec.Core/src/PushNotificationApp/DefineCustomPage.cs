/*
 * Provides a page for a push notification's content. GetInstance returns a registered custom
 * subclass or this base class. The base GetPage returns null for any content, so a page comes only
 * from an override, which can use the stored page.
 */
using NorroTec.Core.Base;
using Xamarin.Forms;

namespace NorroTec.Core.PushNotificationApp
{
    public class DefineCustomPage
    {
        protected ContentPageBase page;
        private static InstancesController<DefineCustomPage> ictrl = new InstancesController<DefineCustomPage>();
        public static DefineCustomPage GetInstance(ContentPageBase page)
        {
            return ictrl.HasCustom()
                    ? ictrl.GetInstance(0, page)
                    : new DefineCustomPage(page);
        }
        [IoCConstructor(0)]
        protected DefineCustomPage(ContentPageBase page)
        {
            this.page = page;
        }

        public virtual Page GetPage(string notificationContent)
        {
            return null;
        }
    }
}
