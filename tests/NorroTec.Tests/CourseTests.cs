/*
 * UI tests that drive the course pages through a TextScreen. Each test logs in with App.Login, or
 * with App.Start().SignIn for the older portal, walks the menu, taps lines by their Number, waits
 * for text of a given kind and answers dialogs by button text. The helpers chain together:
 * MyCourses opens the list, OpenDetail and TapCard open a course from its row, Answer picks a
 * dialog button, and Printed captures what the app writes to Console.Out while an action runs.
 * Expected texts and IDs come from the server data described below, and several tests enroll,
 * cancel or finish courses, so they change that data as they go.
 */
using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static NorroTec.Tests.App;

namespace NorroTec.Tests
{
    // Courses, enrollments, assessments and certificates.
    // lia.campos (only these tests) has NR 10 in progress (2001, and 2000 cancelled long ago), Primeiros Socorros approved (2002),
    // Liderança Presencial not started (2003) and Excel Avançado at 100% (2004); rui.matos has
    // Primeiros Socorros in progress (2005) and the Excel test (2006, not a free course).
    public class CourseTests
    {
        /// <summary>
        /// Both accounts sign in with the same password; Lia is the default user of MyCourses.
        /// </summary>
        const string Lia = "lia.campos", Rui = "rui.matos", Password = "cursos123";

        /// <summary>
        /// Blocks until the screen holds an alert or action sheet; callers then read screen.Dialog
        /// directly.
        /// </summary>
        static void WaitDialog(TextScreen screen) => Wait(screen, () => screen.Dialog != null);

        /// <summary>Logs in and opens "Meus cursos" from the menu; returns once the list shows its rows.</summary>
        static TextScreen MyCourses(string user = Lia)
        {
            // The menu entry is located by its text and tapped by its line Number, because taps
            // address screen lines, not controls.
            var screen = App.Login(user, Password);
            screen.Menu();
            screen.Tap(WaitFor(screen, "Meus cursos", "row").Number);
            // NR 10 Online is in the list of both users, so its row serves as the sign that the
            // list has loaded for either account.
            WaitFor(screen, "NR 10 Online", "row");
            return screen;
        }

        /// <summary>Opens the detail of the course whose row holds the text ("Detalhes" of that card).</summary>
        static void OpenDetail(TextScreen screen, string course)
        {
            var row = WaitFor(screen, course, "row");
            // Takes the first tap line after the course row whose text is exactly Detalhes, which
            // relies on each card's own link coming before the next card's; links of cards above
            // have lower numbers and are skipped.
            var detail = screen.Lines.First(l => l.Number > row.Number && l.Kind == "tap" && l.Text == "Detalhes");
            screen.Tap(detail.Number);
            // The page type alone is not enough, because the detail fills in after the page
            // appears; the wait also needs the busy Aguarde line to be gone before callers read
            // the page.
            Wait(screen, () => screen.CurrentPage is NorroTec.Core.Page.DetailCoursePage && screen.Find("Aguarde", "busy") == null);
        }

        /// <summary>Waits for an alert or action sheet and answers it with the button that holds the text; returns the dialog.</summary>
        static ScreenDialog Answer(TextScreen screen, string button)
        {
            WaitDialog(screen);
            var dialog = screen.Dialog;
            // Matches by substring and takes the first button that contains the text, so a short
            // word like Sim also matches a longer label that holds it.
            int index = dialog.Buttons.ToList().FindIndex(b => b.Contains(button));
            // On failure the dialog's text becomes the assertion message, showing which buttons
            // were offered.
            Assert.True(index >= 0, dialog.ToString());
            // FindIndex counts from zero while screen.Answer takes a one-based button number, so a
            // match at index 0 is answered as 1.
            screen.Answer(index + 1);
            return dialog;
        }

        /// <summary>Taps the body of a course card (name and category), not its "Detalhes" link.</summary>
        static void TapCard(TextScreen screen, string course)
        {
            var row = WaitFor(screen, course, "row");
            // Skipping lines that hold Detalhes keeps the tap on the name and category part of the
            // card, which starts a different flow from the detail page: enrolling, the class list
            // or the enrollment info in the tests below.
            screen.Tap(screen.Lines.First(l => l.Number > row.Number && l.Kind == "tap" && !l.Text.Contains("Detalhes")).Number);
        }

        /// <summary>What the app prints after the action, until a line holds the expected text (the stand-ins print "[open] …", "[share] …").</summary>
        static string Printed(Action action, string expected)
        {
            // Console.Out is swapped only while the action runs and is restored in finally, so an
            // action that throws still leaves the console as it was.
            var old = Console.Out;
            var text = new StringWriter();
            // TextWriter.Synchronized wraps the StringWriter because the app may write from other
            // threads while the test thread reads text.ToString().
            Console.SetOut(TextWriter.Synchronized(text));
            try { action(); Forms.WaitUntil(() => text.ToString().Contains(expected)); }
            finally { Console.SetOut(old); }
            // The result holds everything written up to the moment the line appeared, so callers
            // search it for their line rather than comparing it whole.
            return text.ToString();
        }

        // ---- list and search my courses ----
        [Fact]
        public void MyCoursesListsTheFreeCoursesAndSearchesOnTheServer()
        {
            // MyCourses ends on the free-courses page, not on the plain list that the older portal
            // shows.
            var screen = MyCourses();
            Assert.IsType<NorroTec.Page.ListCoursesCustomPage>(screen.CurrentPage);
            Assert.NotNull(screen.Find("Excel Avançado", "row"));
            Assert.NotNull(screen.Find("Primeiros Socorros", "row"));
            Assert.Null(screen.Find("Teste de Excel", "row"));   // not a free course

            var search = screen.Find("Pesquisar", "search");
            // The query is sent with Enter; compare
            // AllCoursesListSearchesOnTheDeviceAndOpensTheClasses, where typing alone narrows the
            // list.
            screen.Type(search.Number, "socorros");
            screen.Enter(search.Number);
            // Waits for the NR 10 row to vanish instead of checking at once, because the rows
            // change only when the search result arrives.
            Wait(screen, () => screen.Find("NR 10 Online", "row") == null);
            Assert.NotNull(screen.Find("Primeiros Socorros", "row"));

            screen.Type(search.Number, "");   // clearing the search lists everything again
            WaitFor(screen, "NR 10 Online", "row");
        }

        // ---- open a course from its card ----
        [Fact]
        public void TappingAnApprovedCourseCardOpensItsDetail()
        {
            var screen = MyCourses();
            // Primeiros Socorros is approved for Lia (enrollment 2002), so its card goes straight
            // to the detail page.
            TapCard(screen, "Primeiros Socorros");
            Wait(screen, () => screen.CurrentPage is NorroTec.Page.DetailCourseCustomPage);
            WaitFor(screen, "Aprovado");
            // The class name on the detail comes from that approved enrollment.
            Assert.NotNull(screen.Find("Turma Vídeo 2024"));
        }

        // ---- the course detail with assessments and class history ----
        [Fact]
        public void CourseDetailShowsEnrollmentAndAssessments()
        {
            var screen = MyCourses();
            // NR 10 Online is the in-progress enrollment 2001, which has assessments and an older
            // cancelled enrollment.
            OpenDetail(screen, "NR 10 Online");
            Assert.IsType<NorroTec.Page.DetailCourseCustomPage>(screen.CurrentPage);
            WaitFor(screen, "AVALIAÇÕES", "header");
            Assert.NotNull(screen.Find("Turma Online Contínua"));
            // 60% is the progress shown for that enrollment.
            Assert.NotNull(screen.Find("60%"));
            Assert.NotNull(screen.Find("Pós-teste NR 10", "row"));
            Assert.NotNull(screen.Find("Arquivos do curso", "button"));
            WaitFor(screen, "HISTÓRICO", "header");
            // The last row on the page belongs to the HISTÓRICO section, which lists the cancelled
            // enrollment 2000.
            Assert.Contains("Cancelado", screen.Lines.Last(l => l.Kind == "row").Text);
        }

        // ---- launch an enrolled course ----
        [Fact]
        public void ExecuteOpensTheCoursePlayerInAWebPage()
        {
            var screen = MyCourses();
            OpenDetail(screen, "NR 10 Online");
            // Executar is only a caption; the button is the nearest button line numbered before
            // it, found with Last over the lines above.
            var execute = screen.Find("Executar");
            screen.Tap(screen.Lines.Last(l => l.Number < execute.Number && l.Kind == "button").Number);
            var web = WaitFor(screen, "CoursePlayer.aspx", "web");
            // The player URL carries the enrollment it launches, which is 2001 for Lia's NR 10.
            Assert.Contains("enrollmentID=2001", web.Text);
        }

        // ---- cover information (a course without one says so) ----
        [Theory]
        [InlineData("NR 10 Online", "Conhecer os riscos elétricos")]
        [InlineData("Primeiros Socorros", "Nenhum registro encontrado.")]
        public void CoverInfoShowsTheCourseObjectives(string course, string shown)
        {
            var screen = MyCourses();
            OpenDetail(screen, course);
            // The info button's line holds its icon name, ic_info.png, so the button is found by
            // that name.
            screen.Tap(screen.Find("ic_info.png", "button").Number);
            Wait(screen, () => screen.CurrentPage is NorroTec.Core.Page.DetailCourseCoverInfo);
            // For the course with no cover information, the page shows the empty-list text instead
            // of objectives.
            WaitFor(screen, shown);
        }

        // ---- course files ----
        [Fact]
        public void CourseFileIsDownloadedAndOpened()
        {
            var screen = MyCourses();
            OpenDetail(screen, "NR 10 Online");
            screen.Tap(WaitFor(screen, "Arquivos do curso", "button").Number);
            var file = WaitFor(screen, "Lista de verificação", "row");
            // Tapping the file should print an [open] line with the local path; Printed returns
            // once that line appears.
            var printed = Printed(() => screen.Tap(file.Number), "[open]");
            // Substring(7) drops the seven characters of "[open] ", so "[open]
            // x/checklist_nr10.txt" leaves "x/checklist_nr10.txt"; Trim removes the carriage
            // return that splitting on '\n' leaves when lines end in "\r\n".
            var path = printed.Split('\n').First(l => l.StartsWith("[open] ")).Substring(7).Trim();
            Assert.EndsWith("checklist_nr10.txt", path);
            // The downloaded file must exist at that path; if it does not, the captured output is
            // the failure message.
            Assert.True(File.Exists(path), printed);
        }

        // ---- certificate ----
        [Fact]
        public void CertificateIsShownAndShared()
        {
            var screen = MyCourses();
            OpenDetail(screen, "Primeiros Socorros");
            // The certificate button is on the detail of the approved Primeiros Socorros
            // enrollment.
            screen.Tap(WaitFor(screen, "Certificado", "button").Number);
            WaitFor(screen, "CertificateView.aspx", "web");
            WaitFor(screen, "Certificamos que Lia Campos concluiu");
            // The share action is the toolbar line whose text holds share.
            var share = screen.Lines.First(l => l.Kind == "toolbar" && l.Text.Contains("share"));
            // The first share succeeds and prints a [share] line that names the course.
            var printed = Printed(() => screen.Tap(share.Number), "[share]");
            Assert.Contains("[share] Primeiros Socorros:", printed);
            // a download that the server refuses (the ticket has expired) is not shared as the certificate
            NorroTec.Core.Helpers.Settings.AppSettings.AddOrUpdateValue("Authentication.Ticket", "expirado");
            // This tap is not wrapped in Printed, because no console line is expected this time,
            // only a dialog.
            screen.Tap(share.Number);
            WaitDialog(screen);
            // The dialog shows the app's generic error text from its resources, not a message from
            // the server.
            Assert.Equal(NorroTec.Core.Resource.AppResource.ErrorGenericMessage, screen.Dialog.Message);
        }

        // ---- take an assessment from the detail ----
        [Fact]
        public void CurrentAssessmentOpensItsTest()
        {
            var screen = MyCourses();
            OpenDetail(screen, "NR 10 Online");
            // Avaliação de Reação is the current assessment, A11, so tapping it opens its test
            // container.
            screen.Tap(WaitFor(screen, "Avaliação de Reação", "tap").Number);
            // The URL is unescaped first so that its query string can be matched as plain text.
            var web = Uri.UnescapeDataString(WaitFor(screen, "TestContainer.aspx", "web").Text);
            Assert.Contains("assessmentID=A11&enrollmentID=2001", web);
            // Only the presence of the tmp parameter is checked, not its value.
            Assert.Contains("&tmp=", web);
        }

        [Fact]
        public void AssessmentAfterTheCurrentOneNamesThePendingOne()
        {
            var screen = MyCourses();
            OpenDetail(screen, "NR 10 Online");
            // The post-test comes after a pending assessment, so it does not open; the app
            // explains why in a dialog.
            screen.Tap(WaitFor(screen, "Pós-teste NR 10", "tap").Number);
            WaitDialog(screen);
            Assert.Contains("conclua a avaliação pendente", screen.Dialog.Message);
            // The message lists each pending assessment as a bullet item.
            Assert.Contains("● Avaliação de Reação", screen.Dialog.Message);
        }

        // ---- taking a test records the attempt: an assessment course opens from the pending list to its detail ----
        [Fact]
        public void TakingTheTestOfAnAssessmentCourseRecordsTheAttempt()
        {
            // Rui's enrollment 2006 is not a free course, so it is reached through Minhas
            // avaliações rather than Meus cursos.
            var screen = App.Login(Rui, Password);
            screen.Menu();
            screen.Tap(WaitFor(screen, "Minhas avaliações", "row").Number);
            var header = WaitFor(screen, "AVALIAÇÃO", "header");
            // The course's tap line is the first one after the AVALIAÇÃO header whose text holds
            // its name.
            screen.Tap(screen.Lines.First(l => l.Number > header.Number && l.Kind == "tap" && l.Text.Contains("Teste de Excel")).Number);
            Wait(screen, () => screen.CurrentPage is NorroTec.Core.Page.DetailCoursePage);
            screen.Tap(WaitFor(screen, "Teste de nivelamento em Excel", "tap").Number);
            var web = WaitFor(screen, "TestContainer.aspx", "web");
            // Points the web line at the container address carrying score=80 for assessment A31
            // and enrollment 2006; the result text that follows shows the app took that score as a
            // pass.
            screen.Link(web.Number, ServerFixture.Shared.Address + "/norrotec/Web/Lms/Assessment/TestContainer.aspx?assessmentID=A31&enrollmentID=2006&score=80");
            WaitFor(screen, "Resultado: aprovado.");
            // Back on the detail, the assessment row shows its new status and the attempt count, 1
            // of 2.
            screen.Back();
            WaitFor(screen, "Teste de nivelamento em Excel | Aprovado", "row");
            Assert.Contains("Tentativa 1/2", screen.Find("Teste de nivelamento em Excel", "row").Text);
        }

        // ---- list of certificates ----
        [Fact]
        public void CertificatesListsOnlyApprovedCourses()
        {
            var screen = App.Login(Lia, Password);
            // Certificados is a tap line on the start page, so it is reached without the menu.
            screen.Tap(WaitFor(screen, "Certificados", "tap").Number);
            var row = WaitFor(screen, "Primeiros Socorros", "row");
            // NR 10 Online is still in progress, so it has no row among the certificates.
            Assert.Null(screen.Find("NR 10 Online", "row"));
            // Detalhes is matched by exact text among the lines after the course row, whatever
            // their kind.
            screen.Tap(screen.Lines.First(l => l.Number > row.Number && l.Text == "Detalhes").Number);
            WaitFor(screen, "Certificado", "button");
            Assert.NotNull(screen.Find("Aprovado"));
        }

        // ---- pending assessments: a reaction assessment asks for its test container, a graded one has it in the list ----
        [Theory]
        [InlineData("AVALIAÇÃO DE REAÇÃO", "A11")]
        [InlineData("AVALIAÇÃO DE CONHECIMENTO", "A12")]
        public void PendingAssessmentOpensItsTest(string group, string assessment)
        {
            var screen = App.Login(Lia, Password);
            screen.Menu();
            screen.Tap(WaitFor(screen, "Minhas avaliações", "row").Number);
            // The group header is the theory's first argument; the first row under it must name
            // the course, and the first tap line under it opens that assessment.
            var header = WaitFor(screen, group, "header");
            Assert.Contains("NR 10 Online", screen.Lines.First(l => l.Number > header.Number && l.Kind == "row").Text);
            screen.Tap(screen.Lines.First(l => l.Number > header.Number && l.Kind == "tap").Number);
            var web = Uri.UnescapeDataString(WaitFor(screen, "TestContainer.aspx", "web").Text);
            // A11 and A12 are the reaction and knowledge assessments of enrollment 2001.
            Assert.Contains($"assessmentID={assessment}&enrollmentID=2001", web);
        }

        // ---- filter by type, status, category and subcategory ----
        [Fact]
        public void FilterByTypeCategoryAndSubcategory()
        {
            var screen = MyCourses();
            // The filter page opens from the toolbar line whose text is filter.
            screen.Tap(screen.Find("filter", "toolbar").Number);
            screen.Tap(WaitFor(screen, "Tipo de curso", "tap").Number);
            // The course type is chosen in an action sheet, hence Answer; category and subcategory
            // are chosen from list pages instead.
            Answer(screen, "Web");
            screen.Tap(screen.Find("Categoria", "tap").Number);
            screen.Tap(WaitFor(screen, "Tecnologia", "row").Number);
            screen.Tap(WaitFor(screen, "Subcategoria", "tap").Number);
            screen.Tap(WaitFor(screen, "Ferramentas de Escritório", "row").Number);
            // Each chosen value shows on its line as "label | value", which confirms that the
            // subcategory page returned with its choice.
            WaitFor(screen, "Subcategoria | Ferramentas de Escritório", "tap");
            Assert.NotNull(screen.Find("Categoria | Tecnologia", "tap"));
            screen.Tap(screen.Find("Filtrar", "button").Number);
            // Only Web courses in that subcategory stay: NR 10 Online leaves while Excel Avançado
            // remains. Both conditions sit in one wait so that a list that is still empty does not
            // pass.
            Wait(screen, () => screen.Find("NR 10 Online", "row") == null && screen.Find("Excel Avançado", "row") != null);
            Assert.Null(screen.Find("Primeiros Socorros", "row"));
            // The toolbar icon switches to filter_selected while a filter is active.
            Assert.NotNull(screen.Find("filter_selected", "toolbar"));

            screen.Tap(screen.Find("filter", "toolbar").Number);   // the filter page keeps the choices and can clear them
            WaitFor(screen, "Tipo de curso | Web", "tap");
            // remove clears every choice, and the full list returns.
            screen.Tap(WaitFor(screen, "remove", "toolbar").Number);
            WaitFor(screen, "NR 10 Online", "row");
            Assert.Null(screen.Find("filter_selected", "toolbar"));
        }

        /// <summary>
        /// Each row gives the status to choose, a course in that status and a course not in it; for
        /// example, Não iniciado keeps Liderança Presencial and drops Excel Avançado, which is at
        /// 100%.
        /// </summary>
        [Theory]
        [InlineData("Aprovado", "Primeiros Socorros", "NR 10 Online")]
        [InlineData("Disponível", "Comunicação", "NR 10 Online")]
        [InlineData("Não iniciado", "Liderança Presencial", "Excel Avançado")]
        public void FilterByStatusKeepsTheCoursesInThatStatus(string status, string shown, string hidden)
        {
            var screen = MyCourses();
            screen.Tap(screen.Find("filter", "toolbar").Number);
            screen.Tap(WaitFor(screen, "Situação", "tap").Number);
            Answer(screen, status);
            screen.Tap(screen.Find("Filtrar", "button").Number);
            // One course kept and one removed are checked in the same wait, so a half-loaded or
            // empty list does not pass.
            Wait(screen, () => screen.Find(hidden, "row") == null && screen.Find(shown, "row") != null);
        }

        // ---- the enroll/approval branches of a card with no enrollment ----
        [Fact]
        public void CardOfACourseWithOneClassEnrollsAfterConfirmingAndOpensIt()
        {
            // Rui has no enrollment in NR 10 Online, so its card offers to enroll in its class.
            var screen = MyCourses(Rui);
            TapCard(screen, "NR 10 Online");
            // The confirmation names the class, and Sim accepts it.
            Assert.Contains("Turma Online Contínua", Answer(screen, "Sim").Message);
            WaitFor(screen, "CoursePlayer.aspx", "web");
            // Waits for the busy overlay to go before Back, so Back acts on the loaded player
            // page.
            Wait(screen, () => screen.Find("Aguarde", "tap") == null);
            screen.Back();
            // The list row now shows the new enrollment as Em andamento.
            Wait(screen, () => screen.Find("NR 10 Online | Normas Regulamentadoras | Detalhes | Em andamento", "row") != null);
        }

        [Fact]
        public void CardOfAClassThatNeedsApprovalSendsTheRequest()
        {
            var screen = MyCourses(Rui);
            TapCard(screen, "Comunicação");
            // Confirming sends the request, and a second dialog reports whom it went to.
            Assert.Contains("exige aprovação", Answer(screen, "Sim").Message);
            var sent = Answer(screen, "OK");
            Assert.Contains("enviada para aprovação de Marina Gestora", sent.Message);
            // The message must reach the dialog without <b> tags.
            Assert.DoesNotContain("<b>", sent.Message);
            // The card's status line switches to Aguardando aprovação.
            WaitFor(screen, "Comunicação | Comunicação | Detalhes | Aguardando aprovação", "row");
            TapCard(screen, "Comunicação");   // now the request waits: the card only tells so
            Assert.Contains("Aguardando aprovação do gestor", Answer(screen, "OK").Message);
        }

        // ---- choose a class and enroll (a closed class only tells why) ----
        [Fact]
        public void ClassListEnrollsInTheChosenClass()
        {
            var screen = MyCourses(Rui);
            // For Rui, the Excel Avançado card opens its class list instead of a dialog.
            TapCard(screen, "Excel Avançado");
            // A closed class answers with an in-page pop-up, not an alert, hence the check that no
            // dialog is up.
            screen.Tap(WaitFor(screen, "Turma Março (encerrada)").Number);
            WaitFor(screen, "As inscrições desta turma estão encerradas");
            Assert.Null(screen.Dialog);
            screen.Back();   // closes the pop-up
            Wait(screen, () => screen.Find("encerradas") == null);
            // Turma Contínua is open, so choosing it asks for confirmation and then launches the
            // course.
            screen.Tap(screen.Find("Turma Contínua").Number);
            Assert.Contains("Turma Contínua", Answer(screen, "Sim").Message);
            WaitFor(screen, "CoursePlayer.aspx", "web");
            // The player URL carries the course ID, which is 6 for Excel Avançado.
            Assert.Contains("courseID=6", screen.Find("CoursePlayer.aspx", "web").Text);
        }

        // ---- from the detail of a course with no enrollment: enroll, choose the class, the classroom info opens ----
        [Fact]
        public void DetailOfAnAvailableCourseEnrollsThroughItsClassList()
        {
            var screen = MyCourses(Rui);
            // Opened through Detalhes, the course offers Inscrever-se; the class list and the
            // confirmation follow.
            OpenDetail(screen, "Liderança Presencial");
            screen.Tap(WaitFor(screen, "Inscrever-se", "button").Number);
            screen.Tap(WaitFor(screen, "Turma São Paulo - Agosto", "row").Number);
            Answer(screen, "Sim");
            // After enrolling in this classroom course, the app shows the enrollment info page
            // with its meetings.
            WaitFor(screen, "Encontro 1 - Estilos de liderança");
            Assert.IsType<NorroTec.Core.Page.EnrollInfoPage>(screen.CurrentPage);
            Assert.NotNull(screen.Find("Não iniciado"));
            screen.Back();   // the detail now shows the new enrollment
            Wait(screen, () => screen.CurrentPage is NorroTec.Page.DetailCourseCustomPage);
            // The detail reloads: Cancelar inscrição replaces Inscrever-se, and the chosen class
            // is shown.
            WaitFor(screen, "Cancelar inscrição", "button");
            Assert.NotNull(screen.Find("Turma São Paulo - Agosto"));
            Assert.Null(screen.Find("Inscrever-se", "button"));
        }

        // ---- classroom enrollment info with meetings; the address on the map ----
        [Fact]
        public void ClassroomCourseOpensEnrollmentInfoWithMeetings()
        {
            var screen = MyCourses();
            // For Lia this classroom course is enrolled but not started, so its card opens the
            // enrollment info directly.
            TapCard(screen, "Liderança Presencial");
            WaitFor(screen, "Encontro 1 - Estilos de liderança");
            Assert.NotNull(screen.Find("Turma São Paulo - Agosto"));
            Assert.NotNull(screen.Find("Não iniciado"));
            Assert.NotNull(screen.Find("Encontro 2 - Feedback e delegação"));
            screen.Tap(screen.Find("Observações", "tap").Number);   // the first meeting's notes
            WaitFor(screen, "Levar notebook");
        }

        [Theory]
        [InlineData(true, "Sede Cylalia - Sala 3", "Av. Paulista, 1000 10º andar")]   // the class address (top of the page)
        [InlineData(false, "Auditório Térreo", "Av. Paulista, 1000 Térreo")]          // the second meeting's own address
        public void AddressOpensOnTheMap(bool classAddress, string locale, string address)
        {
            var screen = MyCourses();
            TapCard(screen, "Liderança Presencial");
            WaitFor(screen, "Encontro 1 - Estilos de liderança");
            // First picks the map link at the top of the page, the class address, and Last picks
            // the lowest one, the second meeting's.
            var maps = screen.Lines.Where(l => l.Kind == "tap" && l.Text.Contains("ic_action_map")).ToList();
            screen.Tap((classAddress ? maps.First() : maps.Last()).Number);
            Wait(screen, () => screen.CurrentPage is NorroTec.Core.Page.MapPage);
            // The map page shows the address both as text and on a pin line.
            WaitFor(screen, address);
            var map = WaitFor(screen, $"pin {locale}: {address}", "map").Text;   // pinned at São Paulo (-23.55, -46.63)
            // Parses the coordinates after the last " at ": for "... at -23.55, -46.63", splitting
            // on ", " yields -23.55 and -46.63. They are read with the invariant culture so that a
            // comma-decimal locale does not misread the dot.
            var at = map.Substring(map.LastIndexOf(" at ") + 4).Split(", ").Select(n => double.Parse(n, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            // The ranges accept any point near the expected one rather than exact values.
            Assert.InRange(at[0], -23.7, -23.4);
            Assert.InRange(at[1], -46.8, -46.5);
        }

        // ---- cancel an enrollment with a reason ----
        [Fact]
        public void CancelEnrollmentWithAReason()
        {
            var screen = MyCourses(Rui);
            // Rui's Primeiros Socorros is in progress (2005), so the detail offers to cancel it.
            OpenDetail(screen, "Primeiros Socorros");
            screen.Tap(WaitFor(screen, "Cancelar inscrição", "button").Number);
            // Sim confirms, the next sheet chooses the reason, and an OK dialog reports the
            // cancellation.
            Answer(screen, "Sim");
            Answer(screen, "Falta de tempo");
            Assert.Contains("Matrícula cancelada", Answer(screen, "OK").Message);
            // After cancelling, the app returns to the course list, where the row shows Cancelado.
            Wait(screen, () => screen.CurrentPage is NorroTec.Page.ListCoursesCustomPage);
            WaitFor(screen, "Primeiros Socorros | Primeiros Socorros | Detalhes | Cancelado", "row");
        }

        // ---- finish a course ----
        [Fact]
        public void FinishACompletedCourse()
        {
            var screen = MyCourses();
            // Excel Avançado is at 100% for Lia, so its detail offers Finalizar inscrição.
            OpenDetail(screen, "Excel Avançado");
            screen.Tap(WaitFor(screen, "Finalizar inscrição", "button").Number);
            Answer(screen, "Sim");
            // The result dialog states the final status.
            Assert.Contains("Situação: Aprovado", Answer(screen, "OK").Message);
            WaitFor(screen, "Aprovado");
            Assert.NotNull(screen.Find("Certificado", "button"));
            // Once the course is approved, the detail shows the certificate and no longer offers
            // to finish.
            Assert.Null(screen.Find("Finalizar inscrição", "button"));
        }

        // ---- the plain list of all courses (a portal older than 3.6.2: PIN LEGADO) ----
        static TextScreen AllCourses()
        {
            // Signs in through App.Start with the LEGADO PIN instead of App.Login, then waits for
            // the start page title before opening the menu.
            var screen = App.Start().SignIn(Lia, Password, "LEGADO");
            Wait(screen, () => screen.Find("Início", "title") != null);
            screen.Menu();
            screen.Tap(WaitFor(screen, "Meus cursos", "row").Number);
            WaitFor(screen, "NR 10 Online", "row");
            // On this portal the same Meus cursos entry leads to a different page type.
            Assert.IsType<NorroTec.Core.Page.ListCoursesAllPage>(screen.CurrentPage);
            return screen;
        }

        [Fact]
        public void AllCoursesListSearchesOnTheDeviceAndOpensTheClasses()
        {
            var screen = AllCourses();
            Assert.NotNull(screen.Find("Teste de Excel", "row"));   // every course, not only the free ones
            // Typing without Enter narrows this list, and the wait gives the filter time to apply.
            screen.Type(screen.Find("Pesquisar", "search").Number, "excel");
            Wait(screen, () => screen.Find("NR 10 Online", "row") == null);
            Assert.NotNull(screen.Find("Excel Avançado", "row"));
            // Tapping a row here opens the course's classes, so Teste de Excel shows Avaliação
            // Permanente.
            screen.Tap(screen.Find("Teste de Excel", "row").Number);
            WaitFor(screen, "Avaliação Permanente");
        }

        [Fact]
        public void AllCoursesFilterByTypeMatchesTheTypeNames()
        {
            var screen = AllCourses();
            screen.Tap(screen.Find("filter", "toolbar").Number);
            screen.Tap(WaitFor(screen, "Tipo de curso", "tap").Number);
            // The type filter of this page matches courses by their type names: Primeiros Socorros
            // leaves and NR 10 Online stays.
            Answer(screen, "Web");
            screen.Tap(screen.Find("Filtrar", "button").Number);
            Wait(screen, () => screen.Find("Primeiros Socorros", "row") == null);
            Assert.NotNull(screen.Find("NR 10 Online", "row"));
        }
    }
}
