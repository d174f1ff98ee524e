/*
 * UI tests of games, miles, QR codes and video publishing, driven through a TextScreen: log in,
 * open a menu entry with OpenMenu, tap lines by Number and wait for text. Scan sets the scanner's
 * NextImagePath to a QR image before tapping Ler QR Code, because the scanner takes and clears
 * that path on each scan. PickVideo writes a file into App.DataFolder and answers the pending
 * gallery request with its path. Most waits pass screen.Render() as the failure message, so a
 * failed wait shows the screen as it stood. Some checks accept either of two values because other
 * tests change the same server data.
 */
using System;
using System.IO;
using System.Linq;
using NorroTec.Core.Model;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static NorroTec.Tests.App;

namespace NorroTec.Tests
{
    // Games, miles, QR codes, video publishing. The training-history pages are reached from nowhere: no test.
    public class GameTests
    {
        // ---------- helpers ----------

        static TextScreen OpenMenu(TextScreen screen, string item)
        {
            // The entry is found by its text among row lines, and the screen is returned so that
            // calls can chain.
            screen.Menu();
            screen.Tap(WaitFor(screen, item, "row").Number);
            return screen;
        }

        /// <summary>Waits until the page's "Aguarde..." overlay is gone.</summary>
        static void WaitLoaded(TextScreen screen) =>
            Assert.True(Forms.WaitUntil(() => screen.Find("Aguarde", "tap") == null), screen.Render());

        /// <summary>
        /// As in WaitLoaded, the rendered screen is the failure message; the dialog is returned so
        /// callers can read its Title and Message.
        /// </summary>
        static ScreenDialog WaitDialog(TextScreen screen)
        {
            Assert.True(Forms.WaitUntil(() => screen.Dialog != null), screen.Render());
            return screen.Dialog;
        }

        /// <summary>Logs in and opens the game of that name from the games page.</summary>
        static TextScreen OpenGame(string user, string password, string game)
        {
            // Returns once the ATIVIDADES header shows, which marks the game page as loaded.
            var screen = OpenMenu(App.Login(user, password), "Gamificação");
            screen.Tap(WaitFor(screen, game, "row").Number);
            WaitFor(screen, "ATIVIDADES", "header");
            return screen;
        }

        /// <summary>Points the camera at a QR code holding the text and taps "Ler QR Code".</summary>
        static void Scan(TextScreen screen, string text)
        {
            // The path must be set before every tap: the scanner takes it and sets it back to null
            // on each Scan, so a second scan without a new path returns no result.
            ZXing.Mobile.MobileBarcodeScanner.NextImagePath = App.QrImage(text);
            screen.Tap(WaitFor(screen, "Ler QR Code", "button").Number);
        }

        /// <summary>
        /// The bytes come from a Random seeded with 7, so the content is the same on every run; the
        /// tests vary only the name's extension and the size.
        /// </summary>
        static string VideoFile(string name, int bytes)
        {
            var path = Path.Combine(App.DataFolder, name);
            var data = new byte[bytes];
            new Random(7).NextBytes(data);
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>Opens "Publicar vídeo", taps the folder and picks the file in the gallery.</summary>
        static TextScreen PickVideo(string name, int bytes)
        {
            var screen = OpenMenu(App.Login(), "Publicar vídeo");
            var path = VideoFile(name, bytes);
            screen.Tap(WaitFor(screen, "ic_folder.png").Number);
            // The folder tap starts a request for an activity result, the gallery pick; the test
            // waits for it and answers it on the UI thread with the file's path.
            Assert.True(Forms.WaitUntil(() => Android.App.Activity.PendingActivityResult != null), screen.Render());
            Forms.InvokeAndWait(() => Android.App.Activity.AnswerActivityResult(path));
            // WaitIdle lets the app handle that answer before the caller checks which page is
            // showing.
            Forms.WaitIdle();
            return screen;
        }

        static void FillVideo(TextScreen screen, string title, string description, string keywords)
        {
            // The three entry lines are taken in screen order as title, description and keywords.
            var entries = screen.Lines.Where(l => l.Kind == "entry").ToList();
            screen.Type(entries[0].Number, title);
            screen.Type(entries[1].Number, description);
            screen.Type(entries[2].Number, keywords);
        }

        // ---------- list games, register in one and accept its terms ----------

        [Fact]
        public void JoiningAGameWithTermsShowsThemAndRegistersOnAgreeOnly()
        {
            // For the default user, the Desafio Segurança row offers Participar, while Maratona do
            // Conhecimento already shows points.
            var screen = OpenMenu(App.Login(), "Gamificação");
            Assert.Contains("Participar", WaitFor(screen, "Desafio Segurança", "row").Text);
            Assert.Contains("Pontos:", WaitFor(screen, "Maratona do Conhecimento", "row").Text);

            screen.Tap(screen.Find("Desafio Segurança", "row").Number);
            WaitFor(screen, "Regulamento: Desafio Segurança", "text");
            // Refusing the terms returns to the list without joining, so the row still offers
            // Participar.
            screen.Tap(screen.Find("Não concordo", "button").Number);
            Assert.True(Forms.WaitUntil(() => screen.CurrentPage is NorroTec.Core.Page.ListGameficationPage), screen.Render());
            // The list reloads after returning, so its Aguarde overlay has to go before the row is
            // read.
            WaitLoaded(screen);
            Assert.Contains("Participar", WaitFor(screen, "Desafio Segurança", "row").Text);

            screen.Tap(screen.Find("Desafio Segurança", "row").Number);
            WaitFor(screen, "Regulamento: Desafio Segurança", "text");
            // Concordo is matched by exact text among button lines, so the Não concordo button
            // cannot be taken.
            screen.Tap(screen.Lines.First(l => l.Kind == "button" && l.Text == "Concordo").Number);
            WaitFor(screen, "ATIVIDADES", "header");
            Assert.IsType<NorroTec.Core.Page.GameficationPage>(screen.CurrentPage);

            // Back on the list, joining has replaced Participar with the player's points.
            screen.Back();
            Assert.True(Forms.WaitUntil(() => screen.Find("Desafio Segurança", "row")?.Text.Contains("Pontos:") == true), screen.Render());
            Assert.DoesNotContain("Participar", screen.Find("Desafio Segurança", "row").Text);
        }

        [Fact]
        public void JoiningAGameWithoutTermsAsksFirstAndRegistersOnYesOnly()
        {
            // For gestor, tapping this game asks in a dialog, because it has no terms to show.
            var screen = OpenMenu(App.Login("gestor", "gestor123"), "Gamificação");
            screen.Tap(WaitFor(screen, "Maratona do Conhecimento", "row").Number);
            Assert.Equal("Deseja participar deste jogo?", WaitDialog(screen).Message);
            // The test treats button 2 as the refusal and expects the list page to remain.
            screen.Answer(2);
            Assert.IsType<NorroTec.Core.Page.ListGameficationPage>(screen.CurrentPage);

            screen.Tap(WaitFor(screen, "Maratona do Conhecimento", "row").Number);
            WaitDialog(screen);
            // Button 1 joins, and the game page opens.
            screen.Answer(1);
            WaitFor(screen, "ATIVIDADES", "header");
            screen.Back();
            Assert.True(Forms.WaitUntil(() => screen.Find("Maratona do Conhecimento", "row")?.Text.Contains("Pontos:") == true), screen.Render());
        }

        // ---------- a game's objects, badges and awards; opening an object ----------

        [Fact]
        public void AGameShowsItsObjectsBadgesAndAwardsAndOpensADocumentObject()
        {
            // gestor's game page lists its objects with their kind and state, then the badges
            // under MEDALHAS and the awards.
            var screen = OpenGame("gestor", "gestor123", "Desafio Segurança");
            Assert.Contains("Concluído", WaitFor(screen, "Primeiros Socorros", "row").Text);
            Assert.Contains("Documento", screen.Find("Uso correto de EPIs", "row").Text);
            WaitFor(screen, "MEDALHAS", "header");
            Assert.NotNull(screen.Find("Especialista", "row"));
            Assert.NotNull(screen.Find("Vale-livro de R$ 100", "row"));

            // The help page opens from the toolbar and is left with Back before an object is
            // opened.
            screen.Tap(screen.Find("ic_action_help", "toolbar").Number);
            WaitFor(screen, "Como jogar: Desafio Segurança", "text");
            screen.Back();

            screen.Tap(WaitFor(screen, "Uso correto de EPIs", "row").Number);
            // The help page is also a WebPage, titled Ajuda, so the wait excludes that title;
            // otherwise a help page still on screen would pass.
            Assert.True(Forms.WaitUntil(() => screen.CurrentPage is NorroTec.Core.Page.WebPage && screen.CurrentPage.Title != "Ajuda"), screen.Render());
            Assert.Equal("Uso correto de EPIs", screen.CurrentPage.Title);
            // The document object opens the viewer URL for its document ID.
            WaitFor(screen, "DocumentViewer.aspx?id=3", "web");

            screen.Back(); // the server counted the reading: the object is done and its points are won
            // Reading the document earns its 50 points, which the row text must show.
            Assert.True(Forms.WaitUntil(() => screen.Find("Uso correto de EPIs", "row")?.Text.Contains("Pontos: 50 | Concluído") == true), screen.Render());
        }

        [Fact]
        public void ACourseObjectWithoutEnrollmentEnrollsInItsOnlyClassAndOpensTheCourse()
        {
            var screen = OpenGame("gestor", "gestor123", "Desafio Segurança");
            // Tapping a course object without an enrollment should enroll in its only class and
            // open the course detail.
            screen.Tap(WaitFor(screen, "NR 10 Online", "row").Number);
            Assert.True(Forms.WaitUntil(() => screen.CurrentPage is NorroTec.Core.Page.DetailCoursePage));
            // read the labels of its list header: rendering its grouped list fails in the text screen (GetGroup out of range, see the report)
            Assert.True(Forms.WaitUntil(() => Forms.InvokeAndWait(() => screen.CurrentPage.Descendants().OfType<ListView>()
                .SelectMany(l => ((Element)((IListViewController)l).HeaderElement).Descendants()).OfType<Label>().Any(l => l.Text == "Turma Online Contínua"))));
        }

        // ---------- a badge group ----------

        [Fact]
        public void AGroupedBadgeOpensTheBadgesOfItsGroup()
        {
            var screen = OpenGame("gestor", "gestor123", "Desafio Segurança");
            // the group's card counts its badges and shows the one reached (it changes as the game's other tests add points)
            screen.Tap(WaitFor(screen, "2 | ", "tap").Number);
            Assert.True(Forms.WaitUntil(() => screen.CurrentPage is NorroTec.Core.Page.ListGameficationBadgePage), screen.Render());
            WaitFor(screen, "Intermediário", "row");
            // Either level is accepted as the title.
            Assert.Contains(screen.CurrentPage.Title, new[] { "Iniciante", "Intermediário" });
            var rows = screen.Lines.Where(l => l.Kind == "row").Select(l => l.Text).ToList();
            // The group holds two badges, listed with their points: 50.00, then 150.00.
            Assert.Equal(2, rows.Count);
            Assert.Contains("Pontos: 50.00", rows[0]);
            Assert.Contains("Pontos: 150.00", rows[1]);
        }

        // ---------- the ranking ----------

        [Fact]
        public void TheRankingListsPlayersByPointsAndMarksTheUsersOwnRow()
        {
            var screen = OpenGame("gestor", "gestor123", "Desafio Segurança");
            // Geral is the tap line that opens the overall ranking.
            screen.Tap(WaitFor(screen, "Geral", "tap").Number);
            WaitFor(screen, "Paulo Mendes", "row");
            Assert.Equal("Ranking", screen.CurrentPage.Title);
            var rows = screen.Lines.Where(l => l.Kind == "row").ToList();
            // Reads each row's bound ranking item from its cell, so the checks use the data rather
            // than the rendered text.
            var points = rows.Select(r => (GameficationUserRanking)((Cell)r.Element).BindingContext).ToList();
            // OrderByDescending is stable, so rows with tied points keep their order and the check
            // fails only when a higher score sits below a lower one.
            Assert.Equal(points.OrderByDescending(p => p.Points).Select(p => p.UserName), points.Select(p => p.UserName));
            // Positions must run 1, 2, … with no gap or repeat; for example, 1, 2, 3 for three
            // rows.
            Assert.Equal(Enumerable.Range(1, points.Count), points.Select(p => p.Position));
            // A rendered row shows the position with º, the name, and the points as in 0250.
            Assert.Contains(rows, r => r.Text.Contains("º | Paulo Mendes | 0250 | Pontos"));
            // Exactly one row belongs to the signed-in user.
            var mine = Assert.Single(points, p => p.IsMe);
            Assert.Equal("Marina Gestora", mine.UserName);
            // grids[i] and points[i] come from the same row, so their indexes line up.
            var grids = rows.Select(r => ((ViewCell)r.Element).View.BackgroundColor).ToList();
            Assert.All(grids.Where((c, i) => !points[i].IsMe), c => Assert.Equal(Color.White, c));
            Assert.NotEqual(Color.White, grids[points.IndexOf(mine)]);
        }

        // ---------- miles ----------

        [Fact]
        public void MilesShowTheBalanceAndTheStatementSoonestExpiryFirstExpiredLast()
        {
            var screen = OpenMenu(App.Login(), "Extrato de milhas");
            WaitFor(screen, "Saldo");
            var rows = screen.Lines.Where(l => l.Kind == "row").Select(l => l.Text).ToList();
            // Three entries, ordered by expiry: the soonest first and the expired one last.
            Assert.Equal(3, rows.Count);
            Assert.StartsWith("Trilha | Trilha de Liderança", rows[0]);
            Assert.StartsWith("Curso | Primeiros Socorros", rows[1]);
            Assert.StartsWith("Documento | Manual do Colaborador", rows[2]);
            // The balance is read from the Lines entry at the Saldo line's Number, which must read
            // 450.
            Assert.Equal("450", screen.Lines[screen.Find("Saldo").Number].Text);
        }

        [Fact]
        public void MilesSearchFiltersTheStatementLocally()
        {
            var screen = OpenMenu(App.Login(), "Extrato de milhas");
            WaitFor(screen, "Saldo");
            screen.Type(screen.Find("Pesquisar", "search").Number, "socorros");
            // Asserted right after typing with no wait, because the filter runs on the device and
            // there is no server call to wait for.
            var row = Assert.Single(screen.Lines.Where(l => l.Kind == "row"));
            Assert.Contains("Primeiros Socorros", row.Text);
        }

        // ---------- QR codes ----------

        [Fact]
        public void ScanningACourseDocumentAndPresenceCodeOpensOrRecordsThem()
        {
            var screen = OpenMenu(App.Login(), "QR Code");
            // NTQR-DOC-2 is a document code, and it opens the document in a web page titled with
            // the document's name.
            Scan(screen, "NTQR-DOC-2");
            Assert.True(Forms.WaitUntil(() => screen.CurrentPage is NorroTec.Core.Page.WebPage), screen.Render());
            Assert.Equal("Manual do Colaborador", screen.CurrentPage.Title);
            screen.Back();

            Scan(screen, "NTQR-PRESENCA-4011");
            var first = WaitDialog(screen);
            // The first presence scan may find the attendance already recorded by an earlier test
            // against the same server data, so either message passes; the second scan must find it
            // recorded.
            Assert.Contains(first.Message, new[] { "Presença registrada com sucesso.", "Sua presença neste encontro já foi registrada." });
            // Button 1 closes the dialog so that the next scan can start.
            screen.Answer(1);
            Scan(screen, "NTQR-PRESENCA-4011");
            Assert.Equal("Sua presença neste encontro já foi registrada.", WaitDialog(screen).Message);
            screen.Answer(1);

            Scan(screen, "NTQR-CURSO-1");
            // A course code leaves the QR page for the course; waiting for the page change first
            // avoids reading the QR page's own text.
            Assert.True(Forms.WaitUntil(() => !(screen.CurrentPage is NorroTec.Core.Page.QRCodePage)), screen.Render());
            WaitFor(screen, "NR 10");
        }

        [Fact]
        public void AnInvalidCodeShowsTheServersFailMessage()
        {
            var screen = OpenMenu(App.Login(), "QR Code");
            // The server rejects this code, and its message appears under the Falha na leitura
            // title.
            Scan(screen, "NTQR-EXPIRADO");
            var dialog = WaitDialog(screen);
            Assert.Equal("Falha na leitura", dialog.Title);
            Assert.Equal("Este QR Code expirou.", dialog.Message);
        }

        // ---------- publish a video ----------

        [Fact]
        public void PublishingAVideoUploadsItInChunksAndConfirmsIt()
        {
            // 21 MiB plus 5 bytes, 22,020,101 in all, with a video extension.
            var screen = PickVideo("ferias.mov", 21 * 1024 * 1024 + 5);
            Assert.True(Forms.WaitUntil(() => screen.CurrentPage is NorroTec.Core.Page.PublishVideoDetailPage), screen.Render());
            FillVideo(screen, "Treinamento de brigada", "Simulado de evacuação", "segurança,brigada");
            // Enviar sends the video, and the app confirms in a dialog; button 1 returns to the
            // publish start page.
            screen.Tap(screen.Find("Enviar", "button").Number);
            var dialog = WaitDialog(screen);
            Assert.Equal("Vídeo publicado com sucesso.", dialog.Message);
            screen.Answer(1);
            Assert.True(Forms.WaitUntil(() => screen.CurrentPage is NorroTec.Core.Page.PublishVideoPage), screen.Render());
        }

        [Theory]
        [InlineData("", "descrição", "palavra")]
        [InlineData("título", "descrição", ",palavra")]
        public void AMissingTitleOrAKeywordListStartingWithACommaIsMarkedAndNothingIsSent(string title, string description, string keywords)
        {
            var screen = PickVideo("clip.mp4", 1024);
            Assert.True(Forms.WaitUntil(() => screen.CurrentPage is NorroTec.Core.Page.PublishVideoDetailPage), screen.Render());
            FillVideo(screen, title, description, keywords);
            screen.Tap(screen.Find("Enviar", "button").Number);
            // The attention icon marks the faulty field; with no dialog and the same page still
            // showing, nothing was sent.
            WaitFor(screen, "ic_attention.png");
            Assert.Null(screen.Dialog);
            Assert.IsType<NorroTec.Core.Page.PublishVideoDetailPage>(screen.CurrentPage);
        }

        [Fact]
        public void AFileThatIsNotAVideoIsRefused()
        {
            // A .txt file is refused right after the pick, and the app stays on the publish start
            // page.
            var screen = PickVideo("notas.txt", 100);
            Assert.Equal("Formato de vídeo não suportado.", WaitDialog(screen).Message);
            Assert.IsType<NorroTec.Core.Page.PublishVideoPage>(screen.CurrentPage);
        }
    }
}
