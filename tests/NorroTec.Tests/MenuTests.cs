/*
 * Covers the side menu, home tiles, starting from a notification tag, push token registration,
 * incoming push messages, the meeting-alert bell and reading notifications. Tests log in, open the
 * menu through OpenMenu so its counters have loaded, tap rows by their rendered line numbers and
 * wait for the expected page type or title. Menu counters are compared with what the opened pages
 * list. Server state is checked directly: Unregister posts to the notification API with the stored
 * ticket. DataPushNotification.Tag is the static through which a stored tag reaches the starting
 * app.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Android.App;
using Android.Content;
using NorroTec.Core.Data;
using NorroTec.Core.Model;
using NorroTec.Core.View;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using Pages = NorroTec.Core.Page;

namespace NorroTec.Tests
{
    // Side menu, home page, notification tags, push, meeting alerts, notifications.
    // ConfigurationPage is built and reached from nowhere: no test.
    public class MenuTests
    {
        // ---------- the side menu ----------

        [Fact]
        public void MenuEntriesOpenTheirPages()
        {
            // Typed commands, as on the console: a line number is one of the screen last printed.
            var screen = App.Login();
            // Printed output is discarded, while AutoPrint has each command print the screen,
            // which fixes the line numbers the next typed command uses.
            screen.Out = TextWriter.Null;
            screen.AutoPrint = true;
            // The menu's ListView is found in the flyout of the FlyoutPage main page so its
            // rebinding can be watched.
            var menu = ((FlyoutPage)screen.Application.MainPage).Flyout.Descendants().OfType<ListView>().First();
            int rebinds = 0;
            // Counts each replacement of ItemsSource; other property changes add nothing.
            menu.PropertyChanged += (s, e) => rebinds += e.PropertyName == nameof(ListView.ItemsSource) ? 1 : 0;
            // Each entry text is paired with the page type it must open; Início comes last and
            // brings the app back to the home page.
            var entries = new (string Entry, Type Page)[]
            {
                ("Meus cursos", typeof(NorroTec.Page.ListCoursesCustomPage)), ("Trilha", typeof(Pages.ListTrackPage)),
                ("Minhas avaliações", typeof(Pages.ListAssessmentPage)), ("Biblioteca", typeof(Pages.ListCategoryLibraryPage)),
                ("Notícias", typeof(Pages.ListNewsPage)), ("Publicar vídeo", typeof(Pages.PublishVideoPage)),
                ("Gamificação", typeof(Pages.ListGameficationPage)), ("QR Code", typeof(Pages.QRCodePage)),
                ("Extrato de milhas", typeof(Pages.ListMilesPage)), ("Notificações", typeof(Pages.ListNotificationAppPage)),
                ("Sobre", typeof(NorroTec.Page.AboutPage)), ("Início", typeof(NorroTec.Page.HomePage)),
            };
            foreach (var (entry, page) in entries)
            {
                // Each opening gives the menu new rows (its counters reloaded) that print as the old ones.
                int before = rebinds;
                screen.Execute("menu");
                // At least two rebinds since the previous step show the new rows are bound, since
                // their text alone cannot tell them from the old ones.
                Assert.True(Forms.WaitUntil(() => rebinds >= before + 2));
                // The row is matched by its start because an entry can carry a counter after its
                // name.
                screen.Execute("tap " + screen.Lines.First(l => l.Kind == "row" && l.Text.StartsWith(entry)).Number);
                // The entry goes into the failure message to show which menu item did not open its
                // page.
                Assert.True(Forms.WaitUntil(() => page.IsInstanceOfType(screen.CurrentPage)), entry + "\n" + screen.Render());
            }
        }

        [Theory]
        [InlineData("ana.souza", "senha123", true, typeof(Pages.ListCategoryLibraryPage))]
        [InlineData("gestor", "gestor123", false, typeof(Pages.ListLibraryPage))]
        public void MenuEntriesFollowTheUsersPermissions(string user, string password, bool publishesVideos, Type library)
        {
            // publishesVideos is whether the Publicar vídeo row exists; library is an exact page
            // type, compared with GetType so the category page and the plain list are told apart.
            var screen = OpenMenu(App.Login(user, password));
            Assert.Equal(publishesVideos, screen.Find("Publicar vídeo", "row") != null);
            screen.Tap(screen.Find("Biblioteca", "row").Number);
            // CurrentPage can be null while a page is being pushed, hence the null-conditional
            // access.
            Assert.True(Forms.WaitUntil(() => screen.CurrentPage?.GetType() == library), screen.Render());
        }

        [Fact]
        public void MenuCountersAreWhatThePagesList()
        {
            var screen = OpenMenu(App.Login());
            // Both counters are read from the menu rows before either page is opened.
            int assessments = Counter(screen, "Minhas avaliações"), unread = Counter(screen, "Notificações");

            screen.Tap(screen.Find("Minhas avaliações", "row").Number);
            // The wait also requires "Carregando" to be gone, so the list is complete before its
            // rows are counted.
            Assert.True(Forms.WaitUntil(() => screen.CurrentPage is Pages.ListAssessmentPage && screen.Find("Carregando") == null));
            Assert.Equal(assessments, screen.Lines.Count(l => l.Kind == "row"));

            // OpenMenu returns the same screen, so the tap chains on it.
            OpenMenu(screen).Tap(screen.Find("Notificações", "row").Number);
            Assert.True(Forms.WaitUntil(() => screen.Lines.Any(l => l.Kind == "row")), screen.Render());
            // The notifications counter equals the number of notifications not yet clicked.
            Assert.Equal(unread, Notifications(screen).Count(n => !n.IsClicked));
        }

        // ---------- the home page ----------

        [Fact]
        public void HomeTilesOpenTheirPagesAndBackReturnsHome()
        {
            var screen = App.Login();
            var tiles = new (string Tile, Type Page)[]
            {
                ("Cursos Livres", typeof(NorroTec.Page.ListCoursesCustomPage)), ("Trilha", typeof(Pages.ListTrackPage)),
                ("Certificados", typeof(NorroTec.Page.ListCoursesCertificateCustomPage)), ("Videoteca", typeof(NorroTec.Page.VideosPage)),
            };
            // The featured video tile appearing is taken as the home page having loaded before any
            // tile is tapped.
            Assert.True(Forms.WaitUntil(() => screen.Find("Semana da Segurança", "tap") != null), screen.Render());
            foreach (var (tile, page) in tiles)
            {
                screen.Tap(screen.Find(tile, "tap").Number);
                Assert.True(Forms.WaitUntil(() => page.IsInstanceOfType(screen.CurrentPage)), tile + "\n" + screen.Render());
                // Back must report that it navigated, and HomePage must be current again before
                // the next tile is looked up on it.
                Assert.True(screen.Back());
                Assert.True(Forms.WaitUntil(() => screen.CurrentPage is NorroTec.Page.HomePage), screen.Render());
            }
        }

        // ---------- opening the app from a notification tag ----------

        [Theory]
        [InlineData("D:1;x:1", "Política de Segurança da Informação")]
        [InlineData("T:1;x:politica", "Política de Segurança da Informação")]
        [InlineData("A:1", "Minhas avaliações")]
        [InlineData("Z:1", "Início")]
        [InlineData("N:x", "Início")]
        public void EachKindOfTagOpensItsPage(string tag, string title)
        {
            // StartWithTag stores the tag and starts the app in a new data folder before gestor
            // signs in; tags Z:1 and N:x both end on the home page.
            var screen = StartWithTag(tag).SignIn("gestor", "gestor123");
            Assert.True(Forms.WaitUntil(() => screen.Find(title, "title") != null), screen.Render());
            // After the tag is handled it is reset to the empty string, so a later start does not
            // repeat the navigation.
            Assert.Equal("", DataPushNotification.Tag);
        }

        // ---------- push registration and messages ----------

        [Fact]
        public void LoginRegistersThisInstallationsPushToken()
        {
            App.Login("gestor", "gestor123");
            string token = Firebase.Messaging.FirebaseMessaging.Instance.GetToken();
            // The server says whether it holds the token: unregistering answers true only for a registered one.
            Assert.True(Forms.WaitUntil(() => Unregister(token) == "true"));
            // The first true answer removed the token, so a second call gives false; this shows
            // the true came from the login's registration.
            Assert.Equal("false", Unregister(token));
            // The same token is also kept locally by DataPushNotification.
            Assert.Equal(token, new DataPushNotification().GetPushNotification()?.Token);
        }

        [Fact]
        public void ReceivedMessagePostsANotificationWhoseTapOpensItsPage()
        {
            App.Login("gestor", "gestor123");
            // The receive Intent is built by hand with title, body and tag extras and handed
            // straight to the intent service.
            var message = new Intent { Action = "com.google.android.c2dm.intent.RECEIVE" };
            message.PutExtra("title", "Portal");
            message.PutExtra("body", "Nova mensagem");
            message.PutExtra("tag", "N:1");
            NorroTec.Droid.PushNotification.NorroTecIntentService.RunIntentInService(Android.App.Application.Context, message);
            // NotificationManager.Posted is keyed by notification id; id 1 is expected here and
            // tapped below.
            Assert.True(Forms.WaitUntil(() => NotificationManager.Posted.TryGetValue(1, out var n) && n.ContentText == "Nova mensagem"));

            // The tap runs on the UI thread and the test then waits for idle before taking the
            // current screen, since the tap may bring up a different one.
            Forms.InvokeAndWait(() => NotificationManager.Tap(1));
            Forms.WaitIdle();
            var screen = TextScreen.Current;
            Assert.True(Forms.WaitUntil(() => screen.CurrentPage is Pages.DetailNotificationPage), screen.Render());
            // With tag N:1, the detail page shown carries the expected notification title.
            Assert.NotNull(screen.Find("Bem-vindo ao portal de aprendizagem", "title"));
        }

        [Fact]
        public void RegistrationMessageRegistersItsTokenAtTheServer()
        {
            App.Login("gestor", "gestor123");
            var registration = new Intent { Action = "com.google.android.c2dm.intent.REGISTRATION" };
            // A fresh GUID in "N" format, 32 hex digits with no dashes, so the server cannot
            // already hold this id.
            registration.PutExtra("registration_id", "gcm-" + Guid.NewGuid().ToString("N"));
            NorroTec.Droid.PushNotification.NorroTecIntentService.RunIntentInService(Android.App.Application.Context, registration);
            // Unregister answers true only once the service has registered the id, so the check
            // polls until then.
            Assert.True(Forms.WaitUntil(() => Unregister(registration.GetStringExtra("registration_id")) == "true"));
        }

        // ---------- the meeting-alert bell ----------

        [Fact]
        public void BellListsTheUsersUpcomingMeetings()
        {
            var screen = App.Login("gestor", "gestor123");
            // The bell only appears after the home page loads, hence the wait before tapping it.
            Assert.True(Forms.WaitUntil(() => Bell(screen) != null), screen.Render());
            screen.Tap(Bell(screen).Number);
            Assert.True(Forms.WaitUntil(() => screen.CurrentPage is Pages.ListMeetingAlertPage && screen.Find("Encontro 1", "row") != null), screen.Render());
            // Besides the user's own meetings, the alert list has a header for meetings where the
            // user is instructor.
            Assert.NotNull(screen.Find("Meus encontros como instrutor", "header"));
            Assert.NotNull(screen.Find("Liderança Presencial - Encontro 2 - Feedback e delegação", "row"));

            screen.Tap(screen.Find("Encontro 1", "row").Number);
            // Opening a meeting loads a web page through LoginMobile.aspx with a u= parameter, and
            // the page text names the instructor.
            Assert.True(Forms.WaitUntil(() => screen.Find("LoginMobile.aspx?u=", "web") != null), screen.Render());
            Assert.NotNull(screen.Find("Instrutor: Marina Gestora", "text"));
        }

        // ---------- notifications ----------

        [Fact]
        public void ReadingANotificationMarksItReadAndTheCounterGoesDown()
        {
            var screen = OpenMenu(App.Login());
            int before = Counter(screen, "Notificações");
            screen.Tap(screen.Find("Notificações", "row").Number);
            Assert.True(Forms.WaitUntil(() => screen.Lines.Any(l => l.Kind == "row")), screen.Render());
            // The first notification not yet clicked is the one opened; its Subject finds its row
            // and, later, its page title.
            var unread = Notifications(screen).First(n => !n.IsClicked);

            screen.Tap(screen.Find(unread.Subject, "row").Number);
            // The detail page renders in a web view loaded from android_asset, so the wait
            // includes that web line.
            Assert.True(Forms.WaitUntil(() => screen.CurrentPage is Pages.DetailNotificationPage && screen.Find("android_asset", "web") != null), screen.Render());
            Assert.NotNull(screen.Find(unread.Subject, "title"));
            Assert.True(screen.Back());

            // Reopening the menu reloads the counters, which must have dropped by exactly one.
            Assert.Equal(before - 1, Counter(OpenMenu(screen), "Notificações"));
            screen.Tap(screen.Find("Notificações", "row").Number);
            // Back in the list, the notification with the same ID must now be flagged as clicked.
            Assert.True(Forms.WaitUntil(() => Notifications(screen).Any(n => n.ID == unread.ID && n.IsClicked)), screen.Render());
        }

        // ---------- helpers ----------

        static TextScreen OpenMenu(TextScreen screen)
        {
            // Open once the user's name (loaded with the counters) stands above the entries.
            screen.Menu();
            // Lines before the first "list" line form the header; a label among them means the
            // name and counters have loaded.
            Assert.True(Forms.WaitUntil(() => screen.CurrentPage is Pages.MenuPage
                && screen.Lines.TakeWhile(l => l.Kind != "list").Any(l => l.Kind == "label")), screen.Render());
            return screen;
        }

        /// <summary>
        /// Takes the text after the last '|' of the entry's row, so "Notificações | 3" gives 3;
        /// int.Parse throws when that text is not a number.
        /// </summary>
        static int Counter(TextScreen screen, string entry) => int.Parse(screen.Find(entry, "row").Text.Split('|').Last().Trim());

        /// <summary>
        /// Notifications come from each row cell's BindingContext; rows bound to other types are
        /// dropped by OfType.
        /// </summary>
        static NotificationApp[] Notifications(TextScreen screen) =>
            screen.Lines.Where(l => l.Kind == "row").Select(l => ((Cell)l.Element).BindingContext).OfType<NotificationApp>().ToArray();

        /// <summary>
        /// The bell is the line whose element is a Grid directly inside a NavigationAlertButton;
        /// null until it renders.
        /// </summary>
        static ScreenLine Bell(TextScreen screen) =>
            screen.Lines.FirstOrDefault(l => l.Element is Grid grid && grid.Parent is NavigationAlertButton);

        // Starts the program as a tapped notification leaves it: its tag stored before the start.
        static TextScreen StartWithTag(string tag)
        {
            // A new temporary folder set as NORROTEC_APPDATA gives the started app empty local
            // data, and the tag is set before App.Start so it is there at startup.
            var folder = Directory.CreateTempSubdirectory("norrotec").FullName;
            Environment.SetEnvironmentVariable("NORROTEC_APPDATA", folder);
            DataPushNotification.Tag = tag;
            return App.Start(folder);
        }

        static string Unregister(string token)
        {
            var server = new DataServer().GetServer();
            using var http = new HttpClient();
            // Posts a JSON body holding the token to the Unregister endpoint built from the stored
            // server address and instance.
            var request = new HttpRequestMessage(HttpMethod.Post, $"{server.Http}/{server.Instance}/api/NotificationCloudMessaging/Unregister")
            {
                Content = new StringContent("{\"token\":\"" + token + "\"}", Encoding.UTF8, "application/json"),
            };
            // The stored login ticket authorizes the call under the same custom scheme the app
            // sends.
            request.Headers.TryAddWithoutValidation("Authorization", "ValberioToken " + new DataAuthentication().GetAuthentication().Ticket);
            // Send is synchronous and Result blocks; trimming lets the body compare as "true" or
            // "false" regardless of surrounding whitespace.
            return http.Send(request).Content.ReadAsStringAsync().Result.Trim();
        }
    }
}
