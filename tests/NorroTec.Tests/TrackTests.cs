using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace NorroTec.Tests
{
    // J46–J51: tracks (list, detail, certificate, contents, enrollment for change, history).
    public class TrackTests
    {
        const string Password = "trilha123";
        static readonly HttpClient http = new HttpClient();

        /// <summary>A user of its own, registered on the server (User/CreateUser), so that no other test shares its enrollments.</summary>
        static string NewUser()
        {
            string login = "trk" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["UserName"] = login, ["Password"] = Password, ["Name"] = "Teste " + login, ["Email"] = login + "@example.com",
            });
            HttpResponseMessage reply = null;
            for (int i = 0; reply == null; i++)
            {
                try { reply = http.PostAsync(ServerFixture.Shared.Address + "/norrotec/api/User/CreateUser", form).Result; }
                catch (AggregateException) when (i < 100) { System.Threading.Thread.Sleep(100); } // the server is still starting
            }
            Assert.Equal("true", reply.Content.ReadAsStringAsync().Result);
            return login;
        }

        /// <summary>What the user did elsewhere (on the portal): a server call with the user's own ticket; the reply's text.</summary>
        static string Server(string login, string call)
        {
            string Get(string path, string ticket)
            {
                var request = new HttpRequestMessage(HttpMethod.Get, ServerFixture.Shared.Address + "/norrotec/api/" + path);
                if (ticket != null) request.Headers.TryAddWithoutValidation("Authorization", "PerformaToken " + ticket);
                return http.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
            }
            string ticket = JsonSerializer.Deserialize<string>(Get($"Authentication/GetAuthLoginTicket?user={login}&password={Password}", null));
            return Get(call, ticket.Substring(0, ticket.Length - 3));
        }

        static void Wait(TextScreen screen, Func<bool> condition) => Assert.True(Forms.WaitUntil(condition), screen.Render());

        static ScreenLine WaitFor(TextScreen screen, string text, string kind = null)
        {
            ScreenLine line = null;
            Wait(screen, () => (line = screen.Find(text, kind)) != null);
            return line;
        }

        /// <summary>Home → the "Trilha" tile → the track list, loaded.</summary>
        static TextScreen OpenTracks(string login = "ana.souza", string password = "senha123")
        {
            var screen = App.Login(login, password);
            screen.Tap(WaitFor(screen, "Trilha", "tap").Number);
            Wait(screen, () => screen.CurrentPage is NorroTec.Core.Page.ListTrackPage && screen.Find("", "header") != null);
            return screen;
        }

        /// <summary>Taps the first row holding the text (a row of the list, not a line inside it).</summary>
        static void TapRow(TextScreen screen, string text) => screen.Tap(WaitFor(screen, text, "row").Number);

        static void Confirm(TextScreen screen, int button = 1)
        {
            Wait(screen, () => screen.Dialog != null);
            screen.Answer(button);
        }

        // J46: the list, grouped by category, and the search.
        [Fact]
        public void TrackListIsGroupedByCategoryAndSearched()
        {
            var screen = OpenTracks();
            var lines = screen.Render();
            Assert.True(lines.IndexOf("[header] GESTÃO") < lines.IndexOf("Trilha de Liderança"), lines);
            Assert.True(lines.IndexOf("[header] SEGURANÇA") < lines.IndexOf("Trilha de Segurança"), lines);
            Assert.True(lines.IndexOf("[header] TECNOLOGIA") < lines.IndexOf("Trilha de Excel"), lines);

            var search = screen.Find("Pesquisar", "search").Number;
            screen.Type(search, "excel");
            screen.Enter(search);
            Wait(screen, () => screen.Find("Trilha de Segurança", "row") == null && screen.Find("Trilha de Excel", "row") != null);
            Assert.Single(screen.Lines, l => l.Kind == "header");

            screen.Type(search, "");
            WaitFor(screen, "Trilha de Segurança", "row");
        }

        // J47: enroll, then cancel or finish; the list, reloaded from the server, shows the new status.
        [Theory]
        [InlineData("Cancelar inscrição", "Cancelado")]
        [InlineData("Finalizar trilha", "Reprovado")]
        public void TrackIsEnrolledThenCanceledOrFinished(string action, string status)
        {
            var screen = OpenTracks(NewUser(), Password);
            TapRow(screen, "Trilha de Segurança | Detalhes | Disponível");
            screen.Tap(WaitFor(screen, "Inscrever-se", "button").Number);
            Confirm(screen);
            Wait(screen, () => screen.Dialog?.Message == "Inscrição na trilha realizada com sucesso.");
            screen.Answer(1);
            Wait(screen, () => screen.CurrentPage is NorroTec.Core.Page.ListTrackItemPage);
            screen.Back();
            WaitFor(screen, "Inscrito", "label");

            screen.Tap(WaitFor(screen, action, "button").Number);
            Confirm(screen);
            WaitFor(screen, status, "label");
            screen.Back();
            WaitFor(screen, "Trilha de Segurança | Detalhes | " + status, "row");
            screen.Refresh();
            WaitFor(screen, "Trilha de Segurança | Detalhes | " + status, "row");
        }

        // J48: the certificate of an approved track, from the detail's button, and its share.
        [Fact]
        public void TrackCertificateIsShownAndShared()
        {
            var screen = OpenTracks();
            screen.Tap(WaitFor(screen, "Detalhes", "tap").Number); // the first row: Liderança, approved
            screen.Tap(WaitFor(screen, "Certificado", "button").Number);
            Wait(screen, () => screen.CurrentPage?.Title == "Trilha de Liderança" && screen.Find("Certificado", "text") != null);
            Assert.Contains("TrackCertificate.aspx", screen.Find("", "web").Text);

            var output = new System.IO.StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                screen.Tap(screen.Find("share", "toolbar").Number);
                Wait(screen, () => output.ToString().Contains("[share] Trilha de Liderança: "));
            }
            finally { Console.SetOut(console); }
            var file = output.ToString().Split("[share] Trilha de Liderança: ")[1].Split('\n')[0].Trim();
            Assert.StartsWith("%PDF", System.IO.File.ReadAllText(file));
        }

        // J49: a track's contents; a course element opens the course.
        [Fact]
        public void TrackContentsOpenACourse()
        {
            var screen = OpenTracks();
            TapRow(screen, "Trilha de Segurança | Detalhes | Inscrito");
            WaitFor(screen, "Módulo 1 - Fundamentos", "header");
            TapRow(screen, "Segurança em Instalações Elétricas");
            Wait(screen, () => screen.CurrentPage is NorroTec.Core.Page.DetailCoursePage && screen.Find("Turma Online Contínua") != null);
        }

    }
}
