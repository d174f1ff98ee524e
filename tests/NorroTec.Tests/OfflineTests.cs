using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace NorroTec.Tests
{
    // Offline course, offline sync, links in news pages, links in web pages; CallServer's offline cache.
    public class OfflineTests : IDisposable
    {
        const string Player = "http://127.0.0.1:8080";

        public void Dispose() => Android.Net.ConnectivityManager.NetworkOn = true;

        [Fact]
        public void DownloadedCourseIsPlayedOfflineFromTheLocalWebServer()
        {
            var screen = PlayNr10(NetworkAccess.None);
            Assert.Contains("uso sem conexão", screen.Find("uso sem conexão", "text")?.Text ?? screen.Render());
            Assert.True(File.Exists(Path.Combine(App.DataFolder, "Documents", "Courses", "nr10_online", "imsmanifest.xml")));
            var baseXml = Local("LMSGetBaseXML");
            Assert.Contains("\"student_name\":\"Ana Souza\"", baseXml);
            Assert.Contains("\"lesson_status\":\"incomplete\"", baseXml);
            Assert.Equal("", Local("persist/state/j34", "{\"lesson_location\":\"p2\"}"));
            Assert.Equal("{\"lesson_location\":\"p2\"}", Local("retrieve/state/j34"));
            // while another connection holds the database locked, a write is tried a few times and then refused
            using (var db = new SQLite.SQLiteConnection(Path.Combine(App.DataFolder, "Documents", "ValberioDB.db3")))
            {
                db.Execute("BEGIN EXCLUSIVE");
                using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
                Assert.Equal(HttpStatusCode.InternalServerError, http.PostAsync($"{Player}/persist/state/j34", new StringContent("{}")).Result.StatusCode);
            }
            Assert.Equal("{\"lesson_location\":\"p2\"}", Local("retrieve/state/j34"));
            Assert.Equal("OK", Local("remove/state/j34"));
        }

        [Fact]
        public void OfflineProgressReachesTheServerWhenTheNetworkIsBack()
        {
            PlayNr10(NetworkAccess.None);
            string sco = "j35" + Guid.NewGuid().ToString("N")[..8], value = "{\"lesson_status\":\"incomplete\",\"suspend_data\":\"" + sco + "\"}";
            Local($"persist/state/{sco}", value);
            Assert.False(Synced(sco));
            // the server refuses the uploads of a whole pass (the ticket has expired): the row stays unsynced for the next pass
            var settings = NorroTec.Core.Helpers.Settings.AppSettings;
            string ticket = settings.GetValueOrDefault("Authentication.Ticket", null);
            settings.AddOrUpdateValue("Authentication.Ticket", "expirado");
            Android.Net.ConnectivityManager.NetworkOn = true;
            Assert.False(Forms.WaitUntil(() => Synced(sco) == true, TimeSpan.FromSeconds(65)), "a refused upload marked the row synced");
            settings.AddOrUpdateValue("Authentication.Ticket", ticket);
            Assert.True(Forms.WaitUntil(() => Synced(sco) == true, TimeSpan.FromSeconds(90)), "the row was not synced");
            Assert.True(Forms.WaitUntil(() => ServerApi($"Course/GetScormState?EnrollmentID=1001&scoIdentifier={sco}").Contains(sco)));
        }

        // A device without the local row reads the server's copy when online, and nothing when offline.
        [Theory]
        [InlineData(NetworkAccess.Internet, true)]
        [InlineData(NetworkAccess.None, false)]
        public void RetrieveReadsTheServersCopyOnlyWhenOnline(NetworkAccess network, bool fromServer)
        {
            var screen = App.Login();
            string sco = "srv" + Guid.NewGuid().ToString("N")[..8];
            ServerApi($"Course/UpdateScormOffline?EnrollmentID=1001&scoIdentifier={sco}&jsonscormdata={sco}");
            PlayNr10(network, screen);
            Assert.Equal(fromServer ? sco : "", Local($"retrieve/state/{sco}"));
        }

        [Fact]
        public void CourseLinkInANewsPageOpensTheCourse()
        {
            var screen = OpenNews("Nova trilha de segurança");
            screen.Link(screen.Find("", "web").Number, "NewsArticleRedirect.ashx?c1a7");
            Assert.True(Forms.WaitUntil(() => screen.CurrentPage is NorroTec.Core.Page.DetailCoursePage && screen.Find("NR 10 Online") != null), screen.Render());
        }

        // OnOpenObject: a document code of a news link, a library document link, a code the server doesn't know.
        [Theory]
        [InlineData("NewsArticleRedirect.ashx?d2b9", "Manual do Colaborador", null)]
        [InlineData("LibraryDocView.aspx?DocumentID=1", "Política de Segurança da Informação", null)]
        [InlineData("NewsArticleRedirect.ashx?zz99", null, "Conteúdo indisponível")]
        public void LinksInANewsPageOpenTheirObject(string link, string title, string alert)
        {
            var screen = OpenNews("Semana Interna");
            screen.Link(screen.Find("", "web").Number, link);
            if (title != null) Assert.True(Forms.WaitUntil(() => screen.CurrentPage.Title == title), screen.Render());
            else Assert.True(Forms.WaitUntil(() => screen.Dialog?.Title == alert), screen.Render());
        }

        [Fact]
        public void DocumentLinkInAWebPageIsDownloadedWithTheTicketAndOpened()
        {
            var screen = OpenNews("Resultado da pesquisa");
            var output = Printed(() => screen.Link(screen.Find("", "web").Number,
                ServerFixture.Shared.Address + "/norrotec/Web/Cds/Handlers/DownloadCourseFile.ashx?classId=101&file=apostila_nr10.pdf"), "[activity]");
            Assert.Contains("act=android.intent.action.VIEW", output);
            Assert.Contains("typ=application/pdf", output);
            var file = Path.Combine(App.DataFolder, "Documents", "DownloadCourseFile.ashx?classId=101&file=apostila_nr10.pdf");
            Assert.StartsWith("%PDF", File.ReadAllText(file)); // the handler answers only a signed-in caller: the ticket went with it
            Assert.True(Forms.WaitUntil(() => screen.CurrentPage.Title == "Notícias"), screen.Render());
        }

        // WebViewCustomRenderer: a link to another host goes to the browser; a close address closes the page.
        [Theory]
        [InlineData("http://example.org/agenda", "[browser] http://example.org/agenda", "Resultado da pesquisa de clima")]
        [InlineData("/norrotec/Web/closeiframe.aspx", null, "Notícias")]
        public void OtherLinksInAWebPage(string link, string printed, string pageAfter)
        {
            var screen = OpenNews("Resultado da pesquisa");
            if (link.StartsWith("/")) link = ServerFixture.Shared.Address + link;
            var output = Printed(() => screen.Link(screen.Find("", "web").Number, link), printed);
            if (printed != null) Assert.Contains(printed, output);
            Assert.True(Forms.WaitUntil(() => screen.CurrentPage.Title == pageAfter), screen.Render());
        }

        // With no network, a page whose call CallServer caches shows the cached answer; another shows the connection alert.
        [Theory]
        [InlineData("Meus cursos", "NR 10 Online", null)]
        [InlineData("Trilha", null, "Sem conexão com a internet.")]
        public void OfflinePagesAnswerFromTheCacheOrAlert(string menu, string cached, string alert)
        {
            var screen = App.Login();
            OpenMenu(screen, menu);
            Assert.True(Forms.WaitUntil(() => screen.Find("Detalhes") != null), screen.Render());
            OpenMenu(screen, "Início");
            Android.Net.ConnectivityManager.NetworkOn = false;
            OpenMenu(screen, menu);
            if (cached != null) Assert.True(Forms.WaitUntil(() => screen.Find(cached, "row") != null), screen.Render());
            else Assert.True(Forms.WaitUntil(() => screen.Dialog?.Message == alert), screen.Render());
        }

        // The cache is kept per user: offline, the next user signed in on the device doesn't see the last one's courses.
        [Fact]
        public void OfflineCacheIsNotSharedBetweenUsers()
        {
            var screen = App.Login();
            OpenMenu(screen, "Meus cursos");
            Assert.True(Forms.WaitUntil(() => screen.Find("Primeiros Socorros", "row") != null), screen.Render());
            OpenMenu(screen, "Sair");
            Assert.True(Forms.WaitUntil(() => screen.Dialog != null), screen.Render());
            screen.Answer(1);
            Assert.True(Forms.WaitUntil(() => screen.Find("Entrar", "button") != null), screen.Render());
            screen.SignIn("lia.campos", "cursos123");
            Assert.True(Forms.WaitUntil(() => screen.Find("Início", "title") != null), screen.Render());
            Android.Net.ConnectivityManager.NetworkOn = false;
            OpenMenu(screen, "Meus cursos");
            Assert.True(Forms.WaitUntil(() => screen.Dialog?.Message == "Sem conexão com a internet."), screen.Render());
            Assert.Null(screen.Find("Primeiros Socorros", "row"));
        }

        // ---------- helpers ----------

        static void OpenMenu(TextScreen screen, string item)
        {
            // Opens the menu again when it shows closed (it can close once more just after the login).
            Assert.True(Forms.WaitUntil(() =>
            {
                if (screen.Find("open menu", "menu") != null) screen.Menu();
                return screen.Find(item, "row") != null;
            }), screen.Render());
            screen.Tap(screen.Find(item, "row").Number);
        }

        static TextScreen OpenNews(string title)
        {
            var screen = App.Login();
            OpenMenu(screen, "Notícias");
            Assert.True(Forms.WaitUntil(() => screen.Find(title, "row") != null), screen.Render());
            screen.Tap(screen.Find(title, "row").Number);
            Assert.True(Forms.WaitUntil(() => screen.Find("</article>", "text") != null), screen.Render());
            return screen;
        }

        /// <summary>Logs in (unless signed in), downloads NR 10 for offline use, sets the network and plays it from the device.</summary>
        static TextScreen PlayNr10(NetworkAccess network, TextScreen screen = null)
        {
            screen ??= App.Login();
            OpenMenu(screen, "Meus cursos");
            Assert.True(Forms.WaitUntil(() => screen.Find("download.png", "tap") != null), screen.Render());
            screen.Tap(screen.Find("download.png", "tap").Number);
            Assert.True(Forms.WaitUntil(() => screen.Find("playoffline.png", "tap") != null), screen.Render());
            Android.Net.ConnectivityManager.NetworkOn = network == NetworkAccess.Internet;
            screen.Tap(screen.Find("playoffline.png", "tap").Number);
            Assert.True(Forms.WaitUntil(() => screen.Find(Player + "/index.html", "web") != null), screen.Render());
            return screen;
        }

        /// <summary>A request of the course page to the app's web server (POST when there is a body).</summary>
        static string Local(string path, string body = null)
        {
            using var http = new HttpClient();
            var reply = body == null ? http.GetAsync($"{Player}/{path}").Result : http.PostAsync($"{Player}/{path}", new StringContent(body)).Result;
            return reply.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Synced flag of the local SCORM row of the SCO in enrollment 1001, or null when there is none.</summary>
        static bool? Synced(string sco)
        {
            using var db = new SQLite.SQLiteConnection(Path.Combine(App.DataFolder, "Documents", "ValberioDB.db3"));
            return db.Table<NorroTec.Core.Services.State>().ToList().FirstOrDefault(s => s.Key == $"state|1001|{sco}")?.Synced;
        }

        /// <summary>A call to the server's API as ana.souza on another device.</summary>
        static string ServerApi(string pathAndQuery)
        {
            using var http = new HttpClient();
            string api = ServerFixture.Shared.Address + "/norrotec/api/";
            var ticket = http.GetStringAsync(api + "Authentication/GetAuthLoginTicket?user=ana.souza&password=senha123").Result.Trim('"');
            var request = new HttpRequestMessage(HttpMethod.Get, api + pathAndQuery);
            request.Headers.Authorization = new AuthenticationHeaderValue("PerformaToken", ticket[..^3]);
            return http.Send(request).Content.ReadAsStringAsync().Result;
        }

        /// <summary>Runs the action and waits until the console shows the expected text (when given); returns what was printed.</summary>
        static string Printed(Action action, string expected)
        {
            var old = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(writer));
            try
            {
                action();
                if (expected != null) Forms.WaitUntil(() => writer.ToString().Contains(expected));
                else Forms.WaitIdle();
                return writer.ToString();
            }
            finally
            {
                Console.SetOut(old);
            }
        }
    }
}
