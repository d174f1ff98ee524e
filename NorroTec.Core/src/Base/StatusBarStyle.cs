/*
 * Forwards a status-bar style request to the platform IStatusBarStyle implementation found through
 * DependencyService.
 */
using Xamarin.Forms;

namespace NorroTec.Core.Base
{
    public class StatusBarStyle
    {
        public enum StatusBarStyleType
        {
            Default,
            LightContent
        }

        public static void SetStatusBarStyle(StatusBarStyleType statusBarStyleType)
        {
            // The null-conditional call makes this a no-op on platforms with no registered
            // implementation.
            DependencyService.Get<IStatusBarStyle>()?.SetStatusBarStyle(statusBarStyleType);
        }

        public interface IStatusBarStyle
        {
            void SetStatusBarStyle(StatusBarStyleType statusBarStyleType);
        }
    }
}
