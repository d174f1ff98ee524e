namespace NorroTec.Core.Base
{
    /// <summary>
    /// Classe para alterar a cor da StatusBar somente para Android e Ios.
    /// </summary>
    public class StatusBarStyle
    {
        /// <summary>
        /// Each platform implements this interface and registers it with DependencyService.
        /// </summary>
        public interface IStatusBarStyle
        {
            void SetStatusBarStyle(StatusBarStyleType statusBarStyleType);
        }

        public enum StatusBarStyleType
        {
            /// <summary>
            /// Iconic default for state of notification bar.
            /// </summary>
            Default = 0,

            /// <summary>
            /// Light content iconic is calling for white notification bar.
            /// </summary>
            LightContent = 1
        }

        public static void SetStatusBarStyle(StatusBarStyleType statusBarStyleType)
        {
            // Get returns null if no implementation is registered, and the call is then skipped
            // without error.
            var statusBarStyle = Xamarin.Forms.DependencyService.Get<IStatusBarStyle>();

            if (statusBarStyle != null)
            {
                statusBarStyle.SetStatusBarStyle(statusBarStyleType);
            }
        }
    }
}
