using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static NorroTec.Tests.App;

namespace NorroTec.Tests
{
    // Tracks (list, detail, certificate, contents, enrollment for change, history).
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

        static void Confirm(TextScreen screen)
        {
            Wait(screen, () => screen.Dialog != null);
            screen.Answer(1);
        }

        // The list, grouped by category, and the search.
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

        // Enroll, then cancel or finish; the list, reloaded from the server, shows the new status.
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

        // The certificate of an approved track, from the detail's button, and its share.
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

        // A track's contents; a course element opens the course.
        [Fact]
        public void TrackContentsOpenACourse()
        {
            var screen = OpenTracks();
            TapRow(screen, "Trilha de Segurança | Detalhes | Inscrito");
            WaitFor(screen, "Módulo 1 - Fundamentos", "header");
            TapRow(screen, "Segurança em Instalações Elétricas");
            Wait(screen, () => screen.CurrentPage is NorroTec.Core.Page.DetailCoursePage && screen.Find("Turma Online Contínua") != null);
        }


        /// <summary>Opens the contents of the enrolled track Trilha de Segurança (ana's, or the user's given).</summary>
        static TextScreen OpenSafetyTrackContents(string login = null)
        {
            var screen = login == null ? OpenTracks() : OpenTracks(login, Password);
            TapRow(screen, "Trilha de Segurança | Detalhes | Inscrito");
            WaitFor(screen, "Módulo 1 - Fundamentos", "header");
            return screen;
        }

        // Each element type opens its own page: a document, a sub-track (nested contents), a track (its detail,
        // in a sub-structure reached through its header). A user of its own, as opening a document marks it read.
        [Theory]
        [InlineData(null, "Uso correto de EPIs", "Uso correto de EPIs", "Uso correto de EPIs")]
        [InlineData(null, "Complementos", "Complementos", "Política de Segurança da Informação")]
        [InlineData("Módulo 2 - Prática", "Trilha de Liderança", "Detalhes", "Trilha de Liderança")]
        public void TrackElementOpensItsPage(string structure, string element, string title, string shown)
        {
            var login = NewUser();
            Server(login, "Track/TrackEnroll?trackId=1");
            var screen = OpenSafetyTrackContents(login);
            if (structure != null)
            {
                screen.Tap(WaitFor(screen, structure, "header").Number + 1); // the header's sub-structure arrow
                Wait(screen, () => screen.CurrentPage?.Title == structure && screen.Find("", "row") != null);
            }
            TapRow(screen, element);
            Wait(screen, () => screen.CurrentPage?.Title == title && screen.Find(shown) != null);
        }

        // In a closed (approved) track an element that was worked on opens after a read-only warning.
        [Fact]
        public void ElementOfAnApprovedTrackOpensAfterTheReadOnlyWarning()
        {
            var screen = OpenTracks();
            screen.Tap(WaitFor(screen, "Detalhes", "tap").Number); // Liderança, approved
            WaitFor(screen, "Aprovado", "label");
            screen.Tap(screen.Find("Trilha de Liderança", "label").Number + 1); // the arrow to the contents
            TapRow(screen, "Liderança Situacional");
            Wait(screen, () => screen.Dialog?.Message == "Esta trilha já foi encerrada. O item está disponível apenas para consulta.");
            screen.Answer(1);
            Wait(screen, () => screen.CurrentPage is NorroTec.Core.Page.DetailCoursePage && screen.Find("Turma São Paulo") != null);
        }

        static int EnrollInClass(string login, int classId) =>
            JsonDocument.Parse(Server(login, "Course/CreateEnrollStudent?classId=" + classId)).RootElement.GetProperty("enrollID").GetInt32();

        /// <summary>A user enrolled in Trilha de Segurança with two enrollments in its course "Primeiros Socorros em Vídeo":
        /// a canceled one and a newer one (canceled too when asked).</summary>
        static string UserWithTwoEnrollmentsInATrackCourse(bool cancelBoth)
        {
            var login = NewUser();
            Server(login, "Track/TrackEnroll?trackId=1");
            Server(login, "Course/CancelEnrollment?enrollmentID=" + EnrollInClass(login, 201));
            int second = EnrollInClass(login, 201);
            if (cancelBoth) Server(login, "Course/CancelEnrollment?enrollmentID=" + second);
            return login;
        }

        /// <summary>Track contents → the "change enrollment" page of the course element Primeiros Socorros.</summary>
        static TextScreen OpenEnrollmentsForChange(string login)
        {
            var screen = OpenTracks(login, Password);
            TapRow(screen, "Trilha de Segurança | Detalhes | Inscrito");
            screen.Tap(WaitFor(screen, "Primeiros Socorros", "row").Number + 1); // the element type bar with the change icon
            Wait(screen, () => screen.CurrentPage?.Title == "Trocar inscrição" && screen.Find("Turma Vídeo 2024", "row") != null);
            return screen;
        }

        // The canceled enrollment is chosen to count for the element; the page closes and the element shows it.
        [Fact]
        public void EnrollmentThatCountsForATrackElementIsChanged()
        {
            var screen = OpenEnrollmentsForChange(UserWithTwoEnrollmentsInATrackCourse(false));
            Assert.Null(screen.Find("Nova inscrição", "button"));
            TapRow(screen, "Cancelado");
            Wait(screen, () => screen.Dialog?.Message == "Deseja passar para esta inscrição?");
            screen.Answer(1);
            Wait(screen, () => screen.CurrentPage?.Title == "Trilha de Segurança");
            WaitFor(screen, "Primeiros Socorros em Vídeo | 0% | Progresso | Situação: Cancelado", "row");
        }

        // "new enrollment" is offered only when no enrollment of the element is in progress; it opens the course's classes.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void NewEnrollmentIsOfferedOnlyWithoutOneInProgress(bool noneInProgress)
        {
            var screen = OpenEnrollmentsForChange(UserWithTwoEnrollmentsInATrackCourse(noneInProgress));
            Forms.WaitIdle();
            var button = screen.Find("Nova inscrição", "button");
            Assert.Equal(noneInProgress, button != null);
            if (!noneInProgress) return;
            screen.Tap(button.Number);
            Wait(screen, () => screen.CurrentPage is NorroTec.Core.Page.ListCoursesClassPage && screen.Find("Turma Vídeo 2024") != null);
        }

        // The history of a track lists the earlier enrollments; one opens read-only (no new enrollment, no history),
        // while the current one, canceled too, offers a new enrollment.
        [Fact]
        public void EarlierEnrollmentOpensReadOnlyFromTheTrackHistory()
        {
            var login = NewUser();
            for (int i = 0; i < 2; i++)
            {
                Server(login, "Track/TrackEnroll?trackId=1");
                Server(login, $"Track/TrackCancel?trackId=1&enrollDateTicks={EnrollDate(login, 1).Ticks}");
            }
            var screen = OpenTracks(login, Password);
            TapRow(screen, "Trilha de Segurança | Detalhes | Cancelado"); // the latest
            WaitFor(screen, "Nova inscrição", "button");
            screen.Tap(screen.Find("history", "toolbar").Number);
            Wait(screen, () => screen.CurrentPage is NorroTec.Core.Page.ListTrackEnrolledHistoryPage && screen.Find("", "row") != null);
            Assert.Contains("Cancelado", Assert.Single(screen.Lines, l => l.Kind == "row").Text);
            TapRow(screen, "Cancelado");
            Wait(screen, () => screen.CurrentPage is NorroTec.Core.Page.TrackDetailPage && screen.Find("Cancelado", "label") != null);
            Forms.WaitIdle();
            Assert.Null(screen.Find("Nova inscrição", "button"));
            Assert.Null(screen.Find("history", "toolbar"));
        }

        // A track in progress opens its contents, any other its detail; "Detalhes" always opens the detail.
        [Theory]
        [InlineData("Trilha de Segurança | Detalhes | Inscrito", 0, typeof(NorroTec.Core.Page.ListTrackItemPage))]
        [InlineData("Trilha de Segurança | Detalhes | Inscrito", 1, typeof(NorroTec.Core.Page.TrackDetailPage))]
        [InlineData("Trilha de Excel | Detalhes | Disponível", 0, typeof(NorroTec.Core.Page.TrackDetailPage))]
        public void TappedTrackOpensItsContentsOrItsDetail(string row, int line, Type page)
        {
            var screen = OpenTracks();
            screen.Tap(WaitFor(screen, row, "row").Number + line);
            Wait(screen, () => page.IsInstanceOfType(screen.CurrentPage));
        }

        // The status filter asks for past, current and available enrollments: a canceled enrollment is listed
        // with the track available again, and one awaiting approval counts as current.
        [Fact]
        public void TrackListShowsPastCurrentAndAvailableEnrollments()
        {
            var login = NewUser();
            Server(login, "Track/TrackEnroll?trackId=3");
            Server(login, "Track/TrackEnroll?trackId=1");
            Server(login, $"Track/TrackCancel?trackId=1&enrollDateTicks={EnrollDate(login, 1).Ticks}");

            var screen = OpenTracks(login, Password);
            Assert.Equal(new[] { "Trilha de Liderança | Detalhes | Disponível", "Trilha de Segurança | Detalhes | Cancelado",
                "Trilha de Segurança | Detalhes | Disponível", "Trilha de Excel | Detalhes | Aguardando aprovação" },
                screen.Lines.Where(l => l.Kind == "row").Select(l => l.Text));
        }

        // The search of the contents keeps the matching elements under their structure.
        [Fact]
        public void TrackContentsAreSearched()
        {
            var screen = OpenSafetyTrackContents();
            screen.Type(screen.Find("Pesquisar", "search").Number, "epi");
            Wait(screen, () => screen.Find("Segurança em Instalações", "row") == null);
            Assert.Equal("Módulo 1 - Fundamentos", Assert.Single(screen.Lines, l => l.Kind == "header").Text);
            Assert.StartsWith("Documento | Uso correto de EPIs |", Assert.Single(screen.Lines, l => l.Kind == "row").Text);
            screen.Type(screen.Find("Pesquisar", "search").Number, "");
            WaitFor(screen, "Segurança em Instalações", "row");
        }

        static DateTime EnrollDate(string login, int trackId) =>
            DateTime.Parse(JsonDocument.Parse(Server(login, "Track/GetTrackItem?trackId=" + trackId)).RootElement.GetProperty("EnrollDate").GetString(),
                System.Globalization.CultureInfo.InvariantCulture);

        // When the enrollment changed elsewhere in the meantime, the server's message is shown.
        [Theory]
        [InlineData("Trilha de Excel | Detalhes | Disponível", "Inscrever-se", "Você já possui uma matrícula ativa nesta trilha.")]
        [InlineData("Trilha de Segurança | Detalhes | Inscrito", "Cancelar inscrição", "Somente matrículas ativas podem ser canceladas.")]
        public void TrackActionShowsTheServersMessage(string row, string button, string message)
        {
            var login = NewUser();
            bool enroll = button == "Inscrever-se";
            if (!enroll) Server(login, "Track/TrackEnroll?trackId=1");
            var screen = OpenTracks(login, Password);
            screen.Tap(WaitFor(screen, row, "row").Number + 1); // its "Detalhes"
            var line = WaitFor(screen, button, "button");
            Forms.WaitIdle();
            Server(login, enroll ? "Track/TrackEnroll?trackId=3" : $"Track/TrackCancel?trackId=1&enrollDateTicks={EnrollDate(login, 1).Ticks}");
            screen.Tap(line.Number);
            Confirm(screen);
            Wait(screen, () => screen.Dialog?.Message == message);
        }

        // In a track in progress, an element that the server marks as not for mobile is not opened.
        [Theory]
        [InlineData("Excel Avançado", false)]
        [InlineData("Planilhas de Exemplo", false)]
        [InlineData("Avaliação de Conhecimentos em Excel", true)]
        public void ElementNotForMobileIsNotOpened(string element, bool mobile)
        {
            var screen = OpenTracks("gestor", "gestor123");
            TapRow(screen, "Trilha de Excel | Detalhes | Inscrito");
            TapRow(screen, element);
            if (mobile) Wait(screen, () => screen.CurrentPage is NorroTec.Core.Page.DetailCoursePage);
            else
            {
                Wait(screen, () => screen.Dialog?.Message == "Este item não está disponível no aplicativo.");
                Assert.IsType<NorroTec.Core.Page.ListTrackItemPage>(screen.CurrentPage);
            }
        }

        // Past the first page (25 tracks) the end of the list loads the next page, whose tracks join their
        // category's group.
        [Fact]
        public void NextPageOfTracksJoinsTheirGroups()
        {
            var login = NewUser();
            for (int i = 0; i < 8; i++) // 8 canceled enrollments in each track; the server dates an enrollment to the second
            {
                for (var second = DateTime.Now.Second; i > 0 && DateTime.Now.Second == second;) System.Threading.Thread.Sleep(20);
                foreach (var track in new[] { 1, 2, 3 })
                {
                    Server(login, "Track/TrackEnroll?trackId=" + track);
                    Server(login, $"Track/TrackCancel?trackId={track}&enrollDateTicks={EnrollDate(login, track).Ticks}");
                }
            }
            var screen = OpenTracks(login, Password);
            Assert.True(25 == screen.Lines.Count(l => l.Kind == "row"), screen.Render());
            screen.Scroll(screen.Find("", "list").Number);
            Wait(screen, () => screen.Lines.Count(l => l.Kind == "row") == 27);
            Assert.Equal(new[] { "GESTÃO", "SEGURANÇA", "TECNOLOGIA" }, screen.Lines.Where(l => l.Kind == "header").Select(l => l.Text));
            Assert.Equal(9, screen.Lines.Count(l => l.Kind == "row" && l.Text.StartsWith("Trilha de Excel")));
        }
    }
}
