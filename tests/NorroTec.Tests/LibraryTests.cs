/*
 * Drives the app through its text screen in xUnit tests: each test signs in, opens a page from the
 * menu or a home tile, finds lines by their text and kind, then taps, types or answers dialogs.
 * Each expectation is polled with Forms.WaitUntil, and the rendered screen is passed as the
 * failure message. The helpers at the end share one pattern: Rows renders the screen and collects
 * the "row" lines, Titles takes the second " | " field of each, and Search types into the
 * "Pesquisar" line and presses Enter. One test compares ImageUtility's CachedHttpClient with a
 * plain HttpClient download of the same URLs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using NorroTec.Core.Api;
using NorroTec.Core.Data;
using NorroTec.Core.Page;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace NorroTec.Tests
{
    // Document library (list, search, sort, categories, opening documents), videos, news.
    // ana.souza has the category page (LibraryCategoryPage = true); gestor gets the plain list.
    public class LibraryTests
    {
        /// <summary>
        /// The three arrays hold the same six titles in the order each sort field gives. They are
        /// compared with SequenceEqual or Assert.Equal, so their order matters. ByName is plain
        /// alphabetical order.
        /// </summary>
        static readonly string[] ByName = { "Boas-vindas da Diretoria", "Manual do Colaborador", "Planilhas de Exemplo", "Política de Segurança da Informação", "Transmissão ao vivo: Semana da Segurança", "Uso correto de EPIs" };
        static readonly string[] ByType = { "Política de Segurança da Informação", "Transmissão ao vivo: Semana da Segurança", "Manual do Colaborador", "Planilhas de Exemplo", "Boas-vindas da Diretoria", "Uso correto de EPIs" };
        static readonly string[] ByDate = { "Transmissão ao vivo: Semana da Segurança", "Boas-vindas da Diretoria", "Uso correto de EPIs", "Planilhas de Exemplo", "Política de Segurança da Informação", "Manual do Colaborador" };

        // ---------- browse, search and sort the document library ----------

        [Fact]
        public void LibraryIsListedNewestFirstAndSearchedOnTheServer()
        {
            var screen = OpenLibrary("gestor", "gestor123");
            // Before any sort is chosen, the list arrives in publication-date order.
            Assert.Equal(ByDate, Titles(screen));

            Search(screen, "manual");
            // The search result arrives asynchronously and replaces the list, so the check is
            // polled instead of read once.
            Assert.True(Forms.WaitUntil(() => Titles(screen).SequenceEqual(new[] { "Manual do Colaborador" })), screen.Render());
        }

        [Theory]
        [InlineData("Nome", 0)]
        [InlineData("Tipo de documento", 1)]
        [InlineData("Data de publicação", 2)]
        public void SortingTheLibraryReordersItByTheChosenField(string option, int expected)
        {
            // The InlineData index picks the expected order. For example, "Tipo de documento" with
            // 1 expects ByType, so the array order here must stay ByName, ByType, ByDate.
            var order = new[] { ByName, ByType, ByDate }[expected];
            var screen = OpenLibrary("gestor", "gestor123");
            screen.Tap(screen.Find("ic_sort", "toolbar").Number);
            // The sort icon opens a list of radio lines. A chosen option is rendered with an "(x)
            // " prefix, which is checked before ic_done confirms it.
            Assert.True(Forms.WaitUntil(() => screen.Find(option, "radio") != null), screen.Render());
            screen.Tap(screen.Find(option, "radio").Number);
            Assert.NotNull(screen.Find("(x) " + option, "radio"));
            screen.Tap(screen.Find("ic_done", "toolbar").Number);
            Assert.True(Forms.WaitUntil(() => Titles(screen).SequenceEqual(order)), screen.Render());
        }

        [Fact]
        public void ClearingTheLibrarySearchBringsTheWholeListBack()
        {
            var screen = OpenLibrary("gestor", "gestor123");
            Search(screen, "EPI");
            Assert.True(Forms.WaitUntil(() => Titles(screen).SequenceEqual(new[] { "Uso correto de EPIs" })), screen.Render());
            // Typing an empty string without pressing Enter is enough to bring back all six rows.
            screen.Type(screen.Find("Pesquisar", "search").Number, "");
            Assert.True(Forms.WaitUntil(() => Titles(screen).Count == 6), screen.Render());
        }

        // ---------- browse the library by category ----------

        [Fact]
        public void LibraryIsBrowsedByCategory()
        {
            // This account's library opens on categories, so the wait is for a category row
            // instead of the default document row.
            var screen = OpenLibrary("ana.souza", "senha123", "Categoria | Treinamentos");
            Assert.Equal(new[] { "Categoria | Políticas e Normas", "Categoria | Treinamentos" }, Rows(screen));

            screen.Tap(screen.Find("Categoria | Treinamentos", "tap").Number);
            // The row count is part of the wait, so the checks below do not read rows left over
            // from the previous page.
            Assert.True(Forms.WaitUntil(() => screen.Find("Treinamentos", "title") != null && Rows(screen).Count == 2), screen.Render());
            Assert.Equal("Categoria | Vídeos", Rows(screen)[0]);
            // The second row is a document row in "date | title | category" form, so only Contains
            // is checked.
            Assert.Contains("Planilhas de Exemplo", Rows(screen)[1]);

            screen.Tap(screen.Find("Categoria | Vídeos", "tap").Number);
            Assert.True(Forms.WaitUntil(() => screen.Find("Vídeos", "title") != null && Rows(screen).Count == 3), screen.Render());
            // These are the documents two levels down, in date order as in ByDate.
            Assert.Equal(new[] { "Boas-vindas da Diretoria", "Transmissão ao vivo: Semana da Segurança", "Uso correto de EPIs" }, Titles(screen));
        }

        [Theory]
        [InlineData("vídeos", "Categoria | Vídeos")]
        [InlineData("epi", "Uso correto de EPIs")]
        public void SearchingTheCategoriesFindsCategoriesAndDocumentsAtAnyDepth(string text, string found)
        {
            var screen = OpenLibrary("ana.souza", "senha123", "Categoria | Treinamentos");
            Search(screen, text);
            // Exactly one row is expected. "vídeos" finds a category and "epi" finds a document,
            // and both lie below Treinamentos.
            Assert.True(Forms.WaitUntil(() => Rows(screen).Count == 1 && Rows(screen)[0].Contains(found)), screen.Render());
        }

        // ---------- open a library document ----------

        [Fact]
        public void OpeningADocumentShowsItAndRecordsTheHit()
        {
            var screen = OpenLibrary("gestor", "gestor123");
            const string title = "Política de Segurança da Informação";
            screen.Tap(screen.Find(title, "tap").Number);
            // "senhas fortes" is text from the opened document's body, so its presence shows the
            // document content has loaded.
            Assert.True(Forms.WaitUntil(() => screen.Find("senhas fortes", "text") != null), screen.Render());
            Assert.Equal(title, screen.CurrentPage.Title);

            screen.Back();
            // After Back, the wait covers all six rows so that IconOf finds the row on the
            // reloaded list.
            Assert.True(Forms.WaitUntil(() => screen.Find("Biblioteca", "title") != null && Titles(screen).Count == 6), screen.Render());
            screen.Tap(IconOf(screen, title).Number);
            // The details opened from the icon show "100%" after the document has been opened
            // once.
            Assert.True(Forms.WaitUntil(() => screen.Find("100%") != null), screen.Render());
        }

        [Theory]
        [InlineData("Uso correto de EPIs", "<video")]
        [InlineData("Transmissão ao vivo: Semana da Segurança", "Transmissão em andamento.")]
        public void VideosAndRunningBroadcastsOpenInTheViewer(string title, string shown)
        {
            var screen = OpenLibrary("gestor", "gestor123");
            screen.Tap(screen.Find(title, "tap").Number);
            Assert.True(Forms.WaitUntil(() => screen.Find(shown, "text") != null), screen.Render());
            Assert.Equal(title, screen.CurrentPage.Title);
        }

        [Fact]
        public void APdfDocumentIsDownloadedAndOpenedFromItsPage()
        {
            var screen = OpenLibrary("gestor", "gestor123");
            screen.Tap(screen.Find("Manual do Colaborador", "tap").Number);
            Assert.True(Forms.WaitUntil(() => screen.Find("(PDF)", "text") != null), screen.Render());
            // An empty search text with kind "web" takes the first web view line.
            var web = screen.Find("", "web");
            // The first href in the "(PDF)" text line is the download link.
            var link = System.Text.RegularExpressions.Regex.Match(screen.Find("(PDF)", "text").Text, "href=\"([^\"]+)\"").Groups[1].Value;

            screen.Link(web.Number, link);
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Manual_do_Colaborador.pdf");
            // Following the link saves the file in the Personal folder and leaves the page on
            // Biblioteca. Both conditions are waited for together.
            Assert.True(Forms.WaitUntil(() => File.Exists(file) && screen.Find("Biblioteca", "title") != null), screen.Render());
            // The first four bytes must be "%PDF", which shows a real PDF was saved and not an
            // error page.
            Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(file), 0, 4));
        }

        [Fact]
        public void AZipDocumentIsSavedAsTheZipFileItIs()
        {
            var screen = OpenLibrary("gestor", "gestor123");
            screen.Tap(screen.Find("Planilhas de Exemplo", "tap").Number);
            Assert.True(Forms.WaitUntil(() => screen.Dialog != null), screen.Render());
            Assert.Equal("Documento baixado.", screen.Dialog.Title);
            screen.Answer(1);

            // The file is named after the document title and saved in MyDocuments. Opening it with
            // ZipFile proves it is a readable archive.
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Planilhas de Exemplo.zip");
            using var zip = ZipFile.OpenRead(file);
            Assert.Contains(zip.Entries, e => e.Name == "LEIAME.txt");
        }

        // On a 3.6.1 portal (no read hit first), a zip download that can't be set up, here for an unusable stored
        // server address, shows its alert and ends the page's loading state.
        [Fact]
        public void AZipDownloadThatCannotStartEndsTheLoading()
        {
            var screen = App.Start().SignIn("gestor", "gestor123", "LEGADO");
            Assert.True(Forms.WaitUntil(() => screen.Find("Início", "title") != null), screen.Render());
            OpenFromMenu(screen, "Biblioteca");
            // The list must be fully loaded, with no "Aguarde" line, before the server address is
            // broken. Otherwise the list load itself would fail.
            Assert.True(Forms.WaitUntil(() => screen.Find("Planilhas de Exemplo", "tap") != null && screen.Find("Aguarde", "tap") == null), screen.Render());
            // The stored address is replaced only after loading, so only the zip download meets
            // the unusable address.
            NorroTec.Core.Helpers.Settings.AppSettings.AddOrUpdateValue("Server.Http", "http://[sem-endereço");
            screen.Tap(screen.Find("Planilhas de Exemplo", "tap").Number);
            Assert.True(Forms.WaitUntil(() => screen.Dialog?.Title == "Arquivo ZIP"), screen.Render());
            screen.Answer(1);
            // The disappearing "Aguarde" line is the proof that the loading state ended after the
            // alert.
            Assert.True(Forms.WaitUntil(() => screen.Find("Aguarde", "tap") == null), screen.Render());
        }

        // ImageUtility's cache: two images of one file name in different folders are each read as the server sends it.
        [Fact]
        public void ImagesOfOneFileNameInTwoFoldersAreCachedApart()
        {
            App.Start();
            using var http = new System.Net.Http.HttpClient();
            // One client fetches both URLs. Its cache key hashes the whole URL, so the second URL,
            // which ends in the same file name, is not served the first image's cached file. The
            // expected bytes come from a plain HttpClient that sends no ticket.
            var cache = new NorroTec.Core.Base.ImageUtility.CachedHttpClient();
            foreach (var folder in new[] { "Cds", "Lms" })
            {
                var url = $"{ServerFixture.Shared.Address}/norrotec/Web/{folder}/Images/curso_nr10.png";
                Assert.Equal(http.GetByteArrayAsync(url).Result, cache.GetAsync(new Uri(url)).Result);
            }
        }

        // ---------- browse the video library ----------

        [Fact]
        public void VideoLibraryOpensFromItsHomeTile()
        {
            var screen = App.Login();
            screen.Tap(screen.Find("Videoteca", "tap").Number);
            // The video library lists the three videos in the same relative order they have in
            // ByDate.
            Assert.True(Forms.WaitUntil(() => screen.Find("Videoteca", "title") != null && Titles(screen).Count == 3), screen.Render());
            Assert.Equal(new[] { "Transmissão ao vivo: Semana da Segurança", "Boas-vindas da Diretoria", "Uso correto de EPIs" }, Titles(screen));
        }

        // ---------- watch the featured video on Home ----------

        [Fact]
        public void FeaturedVideoOnHomePlaysAndSeeAllOpensTheVideoLibrary()
        {
            var screen = App.Login(); // the library tests above open this broadcast as gestor only
            const string title = "Transmissão ao vivo: Semana da Segurança";
            // The home tile's text is the video title followed by its duration.
            Assert.True(Forms.WaitUntil(() => screen.Find(title + " | 01:00:00", "tap") != null), screen.Render());
            Assert.NotNull(screen.Find("thumb_sipat.png", "image"));

            screen.Tap(screen.Find(title + " | 01:00:00", "tap").Number);
            Assert.True(Forms.WaitUntil(() => screen.Find("Transmissão em andamento.", "text") != null), screen.Render());
            Assert.Equal(title, screen.CurrentPage.Title);
            var server = new DataServer().GetServer();
            // This queries the API directly with the stored ticket. Single requires the call to
            // return exactly one document, and its LibraryItemRead must be set by the playback
            // above.
            var doc = new ApiDocumentsLibrary(server).GetListDocumentLibrary(new DataAuthentication().GetAuthentication().Ticket, null, null, SortLibraryPage.SortLibraryField.SortByName, 0, 1, null, 4).Single();
            Assert.True(doc.LibraryItemRead);

            screen.Back();
            Assert.True(Forms.WaitUntil(() => screen.Find("+ VER TODOS", "button") != null), screen.Render());
            screen.Tap(screen.Find("+ VER TODOS", "button").Number);
            Assert.True(Forms.WaitUntil(() => screen.Find("Videoteca", "title") != null && Titles(screen).Count == 3), screen.Render());
        }

        // ---------- list news and open one ----------

        [Fact]
        public void NewsAreListedSearchedAndOneOpensWithTheTicket()
        {
            var screen = App.Login();
            OpenFromMenu(screen, "Notícias");
            Assert.True(Forms.WaitUntil(() => Rows(screen).Count == 3), screen.Render());
            Assert.StartsWith("Treinamentos | Nova trilha de segurança disponível", Rows(screen)[0]);
            // The third row's view count is kept so it can be compared after one article has been
            // opened.
            int hits = Hits(Rows(screen)[2]);

            Search(screen, "clima");
            Assert.True(Forms.WaitUntil(() => Rows(screen).Count == 1), screen.Render());
            screen.Tap(screen.Find("Resultado da pesquisa de clima", "row").Number);
            Assert.True(Forms.WaitUntil(() => screen.Find("Resultado da pesquisa de clima", "title") != null && screen.Find("<article>", "text") != null), screen.Render());
            // The article is loaded in a WebView through LoginMobile.aspx. The native control's
            // headers are read from its renderer.
            var web = (WebView)screen.Find("LoginMobile.aspx", "web").Element;
            var native = ((WebViewRenderer)screen.RendererOf(web)).Control;
            // The header uses the same "ValberioToken" scheme that CachedHttpClient sends.
            Assert.StartsWith("ValberioToken ", native.RequestHeaders["Authorization"]);
            // The article address is URL-encoded inside the login URL, with ArticleID 3.
            Assert.Contains("NewsArticleDetailMobile.aspx%3fArticleID%3d3", native.Url);

            screen.Back();
            screen.Type(screen.Find("Pesquisar", "search").Number, "");
            // Clearing the search restores all three rows, and the third row's count must now
            // exceed the earlier value.
            Assert.True(Forms.WaitUntil(() => Rows(screen).Count == 3 && Hits(Rows(screen)[2]) > hits), screen.Render());
        }

        // ---------- helpers ----------

        static TextScreen OpenLibrary(string user, string password, string loaded = "Manual do Colaborador")
        {
            var screen = App.Login(user, password);
            OpenFromMenu(screen, "Biblioteca");
            // Callers get a list that is fully loaded: the expected row is shown and the "Aguarde"
            // line is gone.
            Assert.True(Forms.WaitUntil(() => screen.Find(loaded, "row") != null && screen.Find("Aguarde", "tap") == null), screen.Render());
            return screen;
        }

        static void OpenFromMenu(TextScreen screen, string entry)
        {
            screen.Menu();
            Assert.True(Forms.WaitUntil(() => screen.Find(entry, "row") != null), screen.Render());
            screen.Tap(screen.Find(entry, "row").Number);
            // The menu entry's text must equal the title of the page it opens, because both are
            // matched with the same string.
            Assert.True(Forms.WaitUntil(() => screen.Find(entry, "title") != null), screen.Render());
        }

        static void Search(TextScreen screen, string text)
        {
            var line = screen.Find("Pesquisar", "search");
            // Search expects exactly one line of kind "search" containing "Pesquisar".
            screen.Type(line.Number, text);
            screen.Enter(line.Number);
        }

        static List<string> Rows(TextScreen screen)
        {
            // The screen is rendered before Lines is read, so each poll from WaitUntil sees the
            // current rows.
            screen.Render();
            return screen.Lines.Where(l => l.Kind == "row").Select(l => l.Text).ToList();
        }

        // A library row reads "date | title | category".
        static List<string> Titles(TextScreen screen) => Rows(screen).Select(r => r.Split(" | ")[1]).ToList();

        // The icon of a document's row (the second tappable line of the row) opens its details.
        static ScreenLine IconOf(TextScreen screen, string title)
        {
            var row = screen.Find(title, "row");
            // The search starts at the row's number. It takes the first tappable line whose text
            // starts with "image", and First throws if no such line follows.
            return screen.Lines.Skip(row.Number).First(l => l.Kind == "tap" && l.Text.StartsWith("image"));
        }

        // A news row ends with its number of views.
        static int Hits(string row) => int.Parse(row.Split('|').Last().Trim());
    }
}
