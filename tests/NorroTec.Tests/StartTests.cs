using Xamarin.Forms;
using Xunit;

namespace NorroTec.Tests
{
    // J01–J03: start, sign-in.
    public class StartTests
    {
        [Fact]
        public void StartShowsTheLoginPage()
        {
            var screen = App.Start();
            Assert.IsType<NorroTec.Page.LoginPage>(screen.CurrentPage);
            Assert.NotNull(screen.Find("PIN", "entry"));
            Assert.NotNull(screen.Find("Entrar", "button"));
        }

        [Fact]
        public void RightUserAndPasswordOpenTheAppsHomePage()
        {
            var screen = App.Login();
            Assert.IsType<NorroTec.Page.HomePage>(screen.CurrentPage);
        }
    }
}
