using System;
using System.IO;
using System.Net.Http;
using System.Text.Json.Nodes;
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Data;
using NorroTec.Core.Enum;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace NorroTec.Tests
{
    // Start, sign-in and session, and the rules they rest on.
    public class SignInTests
    {
        // ---------- helpers ----------

        static ScreenDialog WaitDialog(TextScreen screen)
        {
            Assert.True(Forms.WaitUntil(() => screen.Dialog != null), screen.Render());
            return screen.Dialog;
        }

        static void WaitTitle(TextScreen screen, string title) =>
            Assert.True(Forms.WaitUntil(() => screen.Find(title, "title") != null), screen.Render());

        static void TapButton(TextScreen screen, string text)
        {
            screen.Render();
            screen.Tap(System.Linq.Enumerable.First(screen.Lines, l => l.Kind == "button" && l.Text == text).Number);
        }

        static void PickMenu(TextScreen screen, string row)
        {
            screen.Menu();
            Assert.True(Forms.WaitUntil(() => screen.Find(row, "row") != null), screen.Render());
            screen.Pick(screen.Find(row, "row").Number);
        }

        static void TypeEntry(TextScreen screen, string label, string text) => screen.Type(screen.Find(label, "entry").Number, text);

        // A ticket that the portal issues for a user, as a QR code or link carries it ("<ticket><DDD>").
        static string PortalTicket(string user, string password)
        {
            using var http = new HttpClient();
            var server = JsonNode.Parse(http.GetStringAsync($"{ServerFixture.Shared.Address}/api/Pin/GetPin?code=NORROTEC").Result);
            var instance = (string)server["instance"];
            var url = $"{server["http"]}{(string.IsNullOrEmpty(instance) ? "" : "/" + instance)}/api/Authentication/GetAuthLoginTicket?user={user}&password={password}";
            return (string)JsonNode.Parse(http.GetStringAsync(url).Result);
        }

        static Authentication StoredAuthentication() => new DataAuthentication().GetAuthentication();

        // ---------- jobs ----------

        // The start opens the login page; a stored notification tag is handed to the app and,
        // after login, the page that the tag names opens instead of Home.
        [Fact]
        public void StartOpensLoginAndAStoredNotificationTagOpensItsPage()
        {
            var screen = App.Start();
            Assert.IsType<NorroTec.Page.LoginPage>(screen.CurrentPage);

            DataPushNotification.Tag = "N:2";
            screen = App.Start(App.DataFolder).SignIn("ana.souza", "senha123");
            // Notification 2: its list, or its detail opened from the list.
            Assert.True(Forms.WaitUntil(() => screen.CurrentPage?.GetType().Name.Contains("Notification") == true), screen.Render());
            Assert.True(string.IsNullOrEmpty(DataPushNotification.Tag));
        }

        // A new start signs in with the stored ticket and renews it only near its end; a ticket that the
        // server doesn't know is refused and the login page stays.
        [Theory]
        [InlineData("fresh")]
        [InlineData("nearEnd")]
        [InlineData("unknown")]
        public void ResumeSignsInWithTheStoredTicketAndRenewsItNearItsEnd(string stored)
        {
            App.Login();
            var before = StoredAuthentication();
            if (stored == "nearEnd") before.Create = DateTime.UtcNow.AddHours(-(before.Duration - 1));
            if (stored == "unknown") before.Ticket = "0123456789abcdef";
            new DataAuthentication().Save(before);

            var screen = App.Start(App.DataFolder);
            if (stored == "unknown")
            {
                Assert.Equal(AppResource.FailLogin, WaitDialog(screen).Message);
                Assert.IsType<NorroTec.Page.LoginPage>(screen.CurrentPage);
                return;
            }
            WaitTitle(screen, "Início");
            Assert.Equal(stored == "nearEnd", StoredAuthentication().Ticket != before.Ticket);
        }

        // Right user, password and PIN open Home; a wrong password or an unknown PIN gives its alert.
        [Theory]
        [InlineData("ana.souza", "senha123", "NORROTEC", null)]
        [InlineData("ana.souza", "errada", "NORROTEC", "AuthenticationUserNotFound")]
        [InlineData("ana.souza", "senha123", "XYZ", "PinNotFound")]
        public void LoginWithPinUserAndPassword(string user, string password, string pin, string alert)
        {
            var screen = App.Start().SignIn(user, password, pin);
            if (alert == null)
            {
                WaitTitle(screen, "Início");
                Assert.IsType<NorroTec.Page.HomePage>(screen.CurrentPage);
                return;
            }
            Assert.Equal(typeof(AppResource).GetProperty(alert).GetValue(null), WaitDialog(screen).Message);
            Assert.IsType<NorroTec.Page.LoginPage>(screen.CurrentPage);
        }

        // An empty field is marked on the form and nothing is sent.
        [Fact]
        public void AnEmptyFieldIsMarkedAndNoLoginHappens()
        {
            var screen = App.Start().SignIn("ana.souza", "", "NORROTEC");
            Assert.True(Forms.WaitUntil(() => screen.Find("ic_attention.png") != null), screen.Render());
            Assert.Null(screen.Dialog);
            Assert.Null(StoredAuthentication().Ticket);
        }

        // A QR code scanned through IBarCodeScanner signs in; an expired and an invalid code are refused.
        [Theory]
        [InlineData("valid", null)]
        [InlineData("expired", "QrCodeExpired")]
        [InlineData("unknown", "QrCodeInvalid")]
        [InlineData("nopin", "QrCodeInvalid")]
        public void LoginWithQrCode(string kind, string alert)
        {
            var ticket = PortalTicket("ana.souza", "senha123");
            string text = kind switch
            {
                "valid" => "QR:" + ticket + "||NORROTEC",
                "expired" => "QR:" + ticket.Substring(0, ticket.Length - 3) + "000||NORROTEC",
                "unknown" => "QR:0123456789abcdef024||NORROTEC",
                _ => "QR:" + ticket,
            };
            var screen = App.Start();
            ZXing.Mobile.MobileBarcodeScanner.NextImagePath = App.QrImage(text);
            TapButton(screen, "Entrar com QR Code");
            if (alert == null)
            {
                WaitTitle(screen, "Início");
                return;
            }
            Assert.Equal(typeof(AppResource).GetProperty(alert).GetValue(null), WaitDialog(screen).Message);
            Assert.IsType<NorroTec.Page.LoginPage>(screen.CurrentPage);
        }

        // The deep link that MainActivity declares signs in, and is used once.
        [Fact]
        public void LoginWithTheDeclaredDeepLink()
        {
            var screen = App.Start(deepLink: "performa://com.norrotec.app/QR:" + PortalTicket("ana.souza", "senha123") + "||NORROTEC");
            WaitTitle(screen, "Início");
            Assert.True(string.IsNullOrEmpty(NorroTec.Core.Helpers.Settings.URLTicket));
        }

        // Carla must accept the terms; refusing returns to login (and she's asked again), accepting opens Home
        // and the server no longer asks.
        [Fact]
        public void RefuseThenAcceptTheAgreements()
        {
            var screen = App.Start().SignIn("carla.dias", "termos123");
            Assert.True(Forms.WaitUntil(() => screen.CurrentPage is NorroTec.Core.Page.AgreementsPage), screen.Render());
            TapButton(screen, "Não concordo");
            WaitDialog(screen);
            screen.Answer(1);
            Assert.True(Forms.WaitUntil(() => screen.CurrentPage is NorroTec.Page.LoginPage), screen.Render());
            Assert.Null(StoredAuthentication().Ticket);

            screen = App.Start().SignIn("carla.dias", "termos123");
            Assert.True(Forms.WaitUntil(() => screen.CurrentPage is NorroTec.Core.Page.AgreementsPage), screen.Render());
            TapButton(screen, "Concordo");
            WaitTitle(screen, "Início");

            App.Login("carla.dias", "termos123");
        }

        // Bruno must change the password; a wrong current one is refused and the page stays; after the
        // change the new one logs in, the old one no longer.
        [Fact]
        public void ChangeThePasswordWhenAskedThenLogInWithTheNewOne()
        {
            var screen = App.Start().SignIn("bruno.lima", "trocar123");
            Assert.True(Forms.WaitUntil(() => screen.CurrentPage is NorroTec.Core.Page.UserChangePasswordPage), screen.Render());
            void Change(string current, string answer)
            {
                TypeEntry(screen, "Senha atual", current);
                TypeEntry(screen, "Nova senha", "nova4567");
                TypeEntry(screen, "Confirmar", "nova4567");
                TapButton(screen, "Enviar");
                Assert.Equal(answer, WaitDialog(screen).Message);
                screen.Answer(1);
            }
            Change("errada1", AppResource.ChangePasswordError);
            Assert.IsType<NorroTec.Core.Page.UserChangePasswordPage>(screen.CurrentPage);

            Change("trocar123", AppResource.ChangePasswordSuccess);
            Assert.True(Forms.WaitUntil(() => screen.CurrentPage is NorroTec.Page.LoginPage), screen.Render());

            screen = App.Start().SignIn("bruno.lima", "trocar123");
            Assert.Equal(AppResource.AuthenticationUserNotFound, WaitDialog(screen).Message);
            App.Login("bruno.lima", "nova4567");
        }

        // Lost password: login and PIN sent; success returns to the login page, an unknown login shows the
        // server's message and stays.
        [Theory]
        [InlineData("ana.souza", null)]
        [InlineData("ninguem", "Usuário não encontrado. Verifique o login informado.")]
        public void LostPassword(string login, string serverMessage)
        {
            var screen = App.Start();
            TapButton(screen, "Esqueci minha senha");
            WaitTitle(screen, "Esqueci minha senha");
            TypeEntry(screen, "Identificação", login);
            TypeEntry(screen, "PIN", "NORROTEC");
            TapButton(screen, "Enviar");
            Assert.Equal(serverMessage ?? AppResource.LostPasswordSuccess, WaitDialog(screen).Message);
            screen.Answer(1);
            Assert.True(Forms.WaitUntil(() => serverMessage == null ? screen.CurrentPage is NorroTec.Page.LoginPage : screen.CurrentPage is NorroTec.Core.Page.UserLostPasswordPage), screen.Render());
        }

        // The app's Client doesn't allow new users: the login page has no "new user" button, the only way to
        // the registration page.
        [Fact]
        public void NewUserButtonIsAbsentWhereTheClientDoesNotAllowIt()
        {
            var screen = App.Start();
            Assert.Null(screen.Find(AppResource.NewUser, "button"));
        }

        // The access-restriction page shows the server's notice, stays after a refresh, and Exit leaves.
        [Fact]
        public void AccessRestrictionPageRefreshAndExit()
        {
            var screen = App.Start().SignIn("diego.rocha", "acesso123");
            Assert.True(Forms.WaitUntil(() => screen.Find("Acesso encerrado") != null), screen.Render());
            screen.Refresh(screen.Find("Acesso encerrado").Number);
            Assert.True(Forms.WaitUntil(() => screen.CurrentPage is NorroTec.Core.Page.AccessRestrictionPeriodPage && screen.Find("Acesso encerrado") != null), screen.Render());

            screen.Tap(screen.Find("ic_exit", "toolbar").Number);
            WaitDialog(screen);
            screen.Answer(1);
            Assert.True(Forms.WaitUntil(() => screen.CurrentPage is NorroTec.Page.LoginPage), screen.Render());
            Assert.Null(StoredAuthentication().Ticket);
            Assert.Null(screen.Dialog);
        }

        // Exit in the menu clears the stored session and the login page returns; a new start stays there.
        [Fact]
        public void LogOutFromTheMenu()
        {
            var screen = App.Login();
            PickMenu(screen, "Sair");
            WaitDialog(screen);
            screen.Answer(1);
            Assert.True(Forms.WaitUntil(() => screen.CurrentPage is NorroTec.Page.LoginPage), screen.Render());
            Assert.Null(screen.Dialog);
            Assert.Null(StoredAuthentication().Ticket);
            Assert.Null(new DataSysInfo().GetSysInfo());

            screen = App.Start(App.DataFolder);
            Assert.IsType<NorroTec.Page.LoginPage>(screen.CurrentPage);
            Assert.Null(screen.Dialog);
        }

        // The login sends Mobile/SaveMobileUserAccess with the device's position; the server records it and answers
        // with its tracking id.
        [Fact]
        public void LoginIsRecordedByTheServerWithTheDevicePosition()
        {
            Environment.SetEnvironmentVariable("NORROTEC_POSITION", "-23.56,-46.65");
            try
            {
                App.Login();
                Assert.True(Forms.WaitUntil(() => ApiMobile.TrackingId.HasValue));
                int first = ApiMobile.TrackingId.Value;
                using var http = new HttpClient();
                var accesses = JsonNode.Parse(http.GetStringAsync(ServerFixture.Shared.Address + "/mobile-accesses.json").Result).AsArray();
                Assert.Contains(accesses, a => (int)a["tracking"] == first && (string)a["latitude"] == "-23.56" && (string)a["longitude"] == "-46.65");
                App.Login();
                Assert.True(Forms.WaitUntil(() => ApiMobile.TrackingId.HasValue && ApiMobile.TrackingId != first));
                Assert.True(ApiMobile.TrackingId > first);
            }
            finally
            {
                Environment.SetEnvironmentVariable("NORROTEC_POSITION", null);
            }
        }

        // About shows the customer and version from the server's sys-info.
        [Fact]
        public void AboutShowsCustomerAndVersion()
        {
            var screen = App.Login();
            PickMenu(screen, "Sobre");
            Assert.True(Forms.WaitUntil(() => screen.Find("Cylalia Treinamentos - Portal de Aprendizagem 5.2.1") != null), screen.Render());
        }

        // ---------- rules ----------

        [Theory]
        [InlineData("abc123045", "abc123", 45)]
        [InlineData("ab", null, 0)]
        [InlineData("abcdefxyz", null, 0)]
        [InlineData(null, null, 0)]
        public void ParseByTicketSplitsTheLifetimeOffOrFailsWithTheTokenError(string value, string ticket, int hours)
        {
            if (ticket == null)
            {
                var ex = Assert.Throws<ExceptionBase>(() => Authentication.ParseByTicket(value));
                Assert.Equal(AppResource.TokenError, ex.Message);
                return;
            }
            var before = DateTime.UtcNow;
            var a = Authentication.ParseByTicket(value);
            Assert.Equal(ticket, a.Ticket);
            Assert.Equal(hours, a.Duration);
            Assert.InRange(a.Create, before, DateTime.UtcNow);
        }

        [Theory]
        [InlineData(null, TypeFunctionality.SysInfo, false)]
        [InlineData("5.1.9", TypeFunctionality.MeetingAlert, true)]
        [InlineData("5.1.10", TypeFunctionality.FilterCourseCategoryAndSubCategory, true)]
        public void FunctionalityGatesFollowTheStoredServerVersion(string version, TypeFunctionality functionality, bool expected)
        {
            Environment.SetEnvironmentVariable("NORROTEC_APPDATA", Directory.CreateTempSubdirectory("norrotec").FullName);
            if (version != null) new DataSysInfo().Save(new SysInfoData { Version = version });
            Assert.Equal(expected, Functionality.ValidateFunctionality(functionality));
        }

        // The PIN lookup and the sign-in answers are cached: offline, a stored session still opens Home,
        // while a PIN never looked up online gives the no-connection alert.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void OfflineTheCachedPinAndSessionOpenHome(bool resume)
        {
            try
            {
                App.Login();
                var folder = App.DataFolder;
                Android.Net.ConnectivityManager.NetworkOn = false;
                if (resume)
                {
                    var screen = App.Start(folder);
                    WaitTitle(screen, "Início");
                }
                else
                {
                    var screen = App.Start().SignIn("ana.souza", "senha123", "OUTROPIN");
                    Assert.Equal(AppResource.NotConnected, WaitDialog(screen).Message);
                }
            }
            finally
            {
                Android.Net.ConnectivityManager.NetworkOn = true;
            }
        }
    }
}
