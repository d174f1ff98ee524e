// Stand-in for the learning-management server: the non-API addresses the client opens or downloads (LoginMobile.aspx, articles, documents, players, certificates, icons, SCORM zips).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;

namespace StandInServer
{
    public class Pages
    {
        const string SessionCookie = "NorroTecSessao";
        readonly Store s;
        public Pages(Store store) { s = store; }

        static string H(string t) => (t ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&#39;");

        public Reply Handle(Ctx c, string[] segs)
        {
            // Caller: the ticket header (an unknown or expired one is refused), else a ticket in the query, else the session cookie set by LoginMobile.aspx.
            var (present, value) = Dispatcher.HeaderTicket(c.Http.Request);
            if (present)
            {
                c.Ticket = s.ValidTicket(value);
                if (c.Ticket == null) return Reply.Unauthorized();
            }
            else
            {
                foreach (var k in new[] { "Token", "authticket", "p" })
                    if (c.Ticket == null && c.Has(k)) c.Ticket = s.ValidTicket(c.Str(k));
                c.Ticket ??= s.ValidTicket(c.Http.Request.Cookies[SessionCookie]);
            }
            if (c.Ticket != null) c.User = s.Users[c.Ticket.UserId];

            string path = string.Join("/", segs).ToLowerInvariant();
            string last = segs.Length == 0 ? "" : segs[^1].ToLowerInvariant();

            if (last is "closeiframe.aspx" or "closeframe.aspx" or "close.html") return Reply.Html("Fechar", "<p>Conteúdo encerrado.</p>");
            if (last.EndsWith(".png") || last.EndsWith(".jpg") || last.EndsWith(".jpeg") || last.EndsWith(".gif")) return Reply.Bytes(Files.Png(path), "image/png");
            if (segs.Length >= 3 && segs[0].Equals("custom", StringComparison.OrdinalIgnoreCase))
            {
                if (path.EndsWith("/web/handlers/downloadcertificate.ashx")) return HistoricCertificate(c);
                if (path.EndsWith("/mobile/privacypolicy.html"))
                    return Reply.Html("Política de Privacidade", "<h1>Política de Privacidade</h1><p>Os dados de uso do aplicativo são tratados somente para fins de treinamento corporativo.</p>");
            }

            if (segs.Length == 6 && path.StartsWith("web/cds/library/files/") && int.TryParse(segs[4], out var fileId)) return Document(c, fileId, download: true);

            switch (path)
            {
                case "": return Reply.Html("Servidor local", "<h1>Portal de Aprendizagem (servidor local)</h1><p>API em /api/{Controller}/{Method}.</p>");
                case "mobile-hub.xml": return MobileHub();
                case "mobile-accesses.json": return Reply.Json(s.Accesses); // what Mobile/SaveMobileUserAccess recorded, for a look at the usage tracking
                case "web/portal/main/loginmobile.aspx": return LoginMobile(c);
                case "web/portal/main/agreementsmobile.aspx":
                    return Reply.Html("Termos de uso", "<h1>Termos de uso do Portal de Aprendizagem</h1><p>Ao aceitar, você concorda em usar o conteúdo apenas para fins de treinamento e em manter sua senha em sigilo.</p>");
                case "web/portal/main/newsarticledetailmobile.aspx": return NewsArticle(c);
                case "web/portal/main/newsarticleredirect.ashx": return NewsRedirect(c);
                case "web/lms/course/coursedetail.aspx":
                    {
                        var k = s.Course(c.Int("courseID") ?? 0);
                        return k == null ? Reply.NotFound() : Reply.Html(k.Description, $"<h1>{H(k.Description)}</h1><p>{H(CourseApi.TypeDescription(k.Type))}</p><p>{H(k.Cover?.Objectives)}</p>");
                    }
                case "web/cds/library/librarydocview.aspx":
                    {
                        var x = s.Document(c.Int("DocumentID") ?? 0);
                        return x == null ? Reply.NotFound() : Reply.Redirect($"{c.Base}/{LibraryApi.DocumentUrl(x)}", $"<p>Abrindo <a href='{H(c.Base + "/" + LibraryApi.DocumentUrl(x))}'>{H(x.Title)}</a></p>");
                    }
                case "web/cds/library/documentviewer.aspx": return Document(c, c.Int("id") ?? 0, download: false);
                case "web/cds/library/download.aspx": return Document(c, c.Int("id") ?? 0, download: true);
                case "web/cds/handlers/downloadscormfile.ashx":
                    {
                        var k = s.Course(c.Int("id") ?? 0);
                        if (k == null) return Reply.NotFound();
                        if (c.User == null) return Reply.Unauthorized();
                        return Reply.Bytes(Files.ScormZip(k), "application/zip", (k.PublishedBaseDir ?? $"curso{k.Id}") + ".zip");
                    }
                case "web/cds/handlers/downloadcoursefile.ashx": return CourseFile(c);
                case "web/lms/track/geticon.ashx": return s.Track(c.Int("i") ?? 0) == null ? Reply.NotFound() : Reply.Bytes(Files.Png("trilha" + c.Str("i")), "image/png");
                case "web/lms/track/trackcertificate.aspx": return TrackCertificate(c, pdf: false);
                case "web/lms/track/trackcertificatedownload.ashx": return TrackCertificate(c, pdf: true);
                case "web/lms/certificate/certificateview.aspx": return CourseCertificate(c, pdf: false);
                case "web/lms/certificate/certificatedownload.ashx": return CourseCertificate(c, pdf: true);
                case "web/lms/player/courseplayer.aspx":
                case "web/lms/player/videoplayer.aspx":
                case "web/lms/player/assessmentplayer.aspx": return Player(c);
                case "web/lms/assessment/testcontainer.aspx": return TestContainer(c);
                case "web/lms/game/gameagreements.aspx":
                case "web/lms/game/gamehelp.aspx":
                    {
                        var g = s.Data.Games.FirstOrDefault(x => x.Id == (c.Int("gameId") ?? 0));
                        if (g == null) return Reply.NotFound();
                        return last == "gamehelp.aspx"
                            ? Reply.Html("Ajuda", $"<h1>Como jogar: {H(g.Name)}</h1><p>Conclua os cursos e documentos do jogo para ganhar pontos e selos.</p><ul>{string.Concat(g.Objects.Select(o => $"<li>{H(o.Name)}: {o.Points:0} pontos</li>"))}</ul>")
                            : Reply.Html("Regulamento", $"<h1>Regulamento: {H(g.Name)}</h1><p>Período: {s.D(g.Start):dd/MM/yyyy} a {s.D(g.Finish):dd/MM/yyyy}. A pontuação considera apenas atividades concluídas no período.</p>");
                    }
                case "web/lms/meeting/meetingdetail.aspx":
                    {
                        var (k, x, m) = s.MeetingById(c.Int("meetingID") ?? 0);
                        if (m == null) return Reply.NotFound();
                        var a = m.Address ?? x.Address;
                        return Reply.Html(m.Subject, $"<h1>{H(m.Subject)}</h1><p>{H(k.Description)} - {H(x.Description)}</p><p>{s.D(m.Start):dd/MM/yyyy HH:mm} às {s.D(m.End):HH:mm}</p><p>{H(a?.Locale)}, {H(a?.Address1)} - {H(a?.City)}/{H(a?.State)}</p><p>Instrutor: {H(m.Instructors)}</p>");
                    }
            }
            return Reply.NotFound();
        }

        /// <summary>Signs the web session in (cookie) and sends the browser on to u; the body says which address it opens.</summary>
        Reply LoginMobile(Ctx c)
        {
            var u = c.Str("u");
            if (c.User == null)
                return Reply.Html("Entrar", $"<h1>Sessão não iniciada</h1><p>Entre pelo aplicativo para abrir {H(string.IsNullOrEmpty(u) ? "o portal" : u)}.</p>");
            c.Http.Response.Cookies.Append(SessionCookie, c.Ticket.Value, new Microsoft.AspNetCore.Http.CookieOptions { HttpOnly = true, Path = "/" });
            if (string.IsNullOrEmpty(u))
                return Reply.Html("Sessão iniciada", $"<h1>Sessão iniciada</h1><p>Olá, {H(c.User.Rec.Name)}. Nenhuma página a abrir.</p>");
            var target = u;
            var p = c.Str("p");
            if (!string.IsNullOrEmpty(p) && target.EndsWith("=")) target += Uri.EscapeDataString(p);
            return Reply.Redirect(target, $"<h1>Sessão iniciada</h1><p>Abrindo <a href=\"{H(target)}\">{H(target)}</a></p>");
        }

        Reply MobileHub()
        {
            var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?><servers>");
            foreach (var x in s.Data.Servers)
                sb.Append($"<server><id>{H(x.Id)}</id><pin>{H(x.Pin)}</pin><http>{H(x.Http)}</http><https>{H(x.Https)}</https><instance>{H(x.Instance)}</instance></server>");
            return Reply.Text(sb.Append("</servers>").ToString(), "text/xml; charset=utf-8");
        }

        Reply NewsArticle(Ctx c)
        {
            var n = s.Data.News.FirstOrDefault(x => x.Id == (c.Int("ArticleID") ?? 0));
            if (n == null) return Reply.NotFound();
            s.NewsHits[n.Id] = (s.NewsHits.TryGetValue(n.Id, out var h) ? h : n.Hits) + 1;
            c.User?.ReadNews.Add(n.Id);
            return Reply.Html(n.Title, $"<article><h1>{H(n.Title)}</h1><p><small>{H(n.Category)} | {H(n.Author)} | {s.D(n.PublishDate):dd/MM/yyyy}</small></p>{n.Body}</article>");
        }

        Reply NewsRedirect(Ctx c)
        {
            var code = c.Http.Request.QueryString.Value?.TrimStart('?') ?? "";
            if (code.Contains('=')) code = c.Str("code") ?? code[(code.IndexOf('=') + 1)..];
            var l = s.Data.NewsLinks.FirstOrDefault(x => string.Equals(x.Code, Uri.UnescapeDataString(code), StringComparison.OrdinalIgnoreCase));
            if (l == null) return Reply.NotFound();
            string target = l.Type == 1 ? $"{c.Base}/Web/Lms/Course/CourseDetail.aspx?courseID={l.Id}" : s.Document(l.Id) is DocumentRec d ? $"{c.Base}/{LibraryApi.DocumentUrl(d)}" : null;
            return target == null ? Reply.NotFound() : Reply.Redirect(target, $"<p>Abrindo <a href=\"{H(target)}\">{H(target)}</a></p>");
        }

        Reply Document(Ctx c, int id, bool download)
        {
            var x = s.Document(id);
            if (x == null) return Reply.NotFound();
            var ext = (x.Ext ?? "").ToLowerInvariant();
            // The viewer shows a PDF as a page that links to the file (an address ending in .pdf, which the app downloads and opens).
            if (ext == "pdf" && !download)
                return Reply.Html(x.Title, $"<h1>{H(x.Title)}</h1><p>{H(x.Description)}</p><p><a href=\"{H(c.Base)}/Web/Cds/Library/Files/{x.Id}/{Safe(x.Title)}.pdf\">{H(x.Title)} (PDF)</a></p>");
            if (ext == "pdf")
                return Reply.Bytes(Files.Pdf(x.Title, new[] { x.Description ?? "", $"Autor: {x.Author}", $"Publicado em {s.D(x.PublishDate):dd/MM/yyyy}" }), "application/pdf", download ? Safe(x.Title) + ".pdf" : null);
            if (ext == "zip")
                return Reply.Bytes(Files.Zip(("LEIAME.txt", $"{x.Title}\r\n{x.Description}\r\n"), ("exemplo.csv", "produto;quantidade;valor\r\nCaneta;10;2,50\r\nCaderno;5;12,90\r\n")), "application/zip", Safe(x.Title) + ".zip");
            string body = x.Type switch
            {
                "article" => x.Body ?? $"<p>{H(x.Description)}</p>",
                "media" => $"<h1>{H(x.Title)}</h1><video controls width=\"100%\" poster=\"{H(c.Base + "/" + x.Video?.Thumbnail)}\"><source src=\"{H(c.Base)}/Web/Cds/Media/{x.Id}.mp4\" type=\"video/mp4\"></video><p>Duração: {H(x.Video?.MediaTime)}</p>",
                "broadcast" => $"<h1>{H(x.Title)}</h1><p>{(x.BroadcastRunning ? "Transmissão em andamento." : "A transmissão não está em andamento.")}</p>",
                _ => $"<h1>{H(x.Title)}</h1><p>{H(x.Description)}</p>"
            };
            return Reply.Html(x.Title, body);
        }

        static string Safe(string t) => new string((t ?? "arquivo").Select(ch => char.IsLetterOrDigit(ch) || ch == '-' || ch == '_' ? ch : '_').ToArray());

        Reply CourseFile(Ctx c)
        {
            if (c.User == null) return Reply.Unauthorized();
            var (k, _) = s.ClassById(c.Int("classId") ?? 0);
            var f = k?.Files.FirstOrDefault(x => string.Equals(x.FileName, c.Str("file"), StringComparison.OrdinalIgnoreCase));
            if (f == null) return Reply.NotFound();
            if (!s.EnrollmentsOf(c.User.Id).Any(e => e.CourseId == k.Id)) return Reply.Unauthorized();
            if (f.ContentType == "application/pdf")
                return Reply.Bytes(Files.Pdf(f.Description, new[] { k.Description, $"Arquivo: {f.FileName}" }), f.ContentType, f.FileName);
            return Reply.Bytes(Encoding.UTF8.GetBytes($"{f.Description}\r\n{k.Description}\r\n- Desligue a energia antes da manutenção.\r\n- Use os EPIs adequados.\r\n"), f.ContentType ?? "application/octet-stream", f.FileName);
        }

        Reply CourseCertificate(Ctx c, bool pdf)
        {
            if (c.User == null) return Reply.Unauthorized();
            var e = s.EnrollmentOf(c.User.Id, c.Int("enrollmentID") ?? 0);
            var k = e == null ? null : s.Course(e.CourseId);
            if (k == null || e.Status != "AP" || !k.Certificate) return Reply.NotFound();
            return Certificate(c.User, k.Description, e.Finalized, pdf, $"certificado_{e.Id}.pdf");
        }

        Reply TrackCertificate(Ctx c, bool pdf)
        {
            if (c.User == null) return Reply.Unauthorized();
            var t = s.Track(c.Int("trackId") ?? 0);
            long ticks = c.Long("enrollDateTicks") ?? 0;
            var e = s.TrackEnrollments.FirstOrDefault(x => x.UserId == c.User.Id && x.TrackId == t?.Id && x.EnrollDate.Ticks == ticks);
            if (t == null || e == null || e.Status != 2 || !t.AllowCertificate) return Reply.NotFound();
            return Certificate(c.User, t.Name, e.Finalized, pdf, $"certificado_trilha_{t.Id}.pdf");
        }

        Reply HistoricCertificate(Ctx c)
        {
            if (c.User == null) return Reply.Unauthorized();
            int item = c.Int("iditem") ?? 0;
            var u = s.Users.TryGetValue(c.Int("userid") ?? 0, out var x) ? x : null;
            if (u == null) return Reply.NotFound();
            var me = c.User.Rec;
            if (u.Id != c.User.Id && !me.HistoricAdmin && !(me.HistoricManager && me.Subordinates.Contains(u.Rec.Login, StringComparer.OrdinalIgnoreCase))) return Reply.Unauthorized();
            var k = s.Course(item);
            var e = s.EnrollmentsOf(u.Id).Where(y => y.CourseId == item && y.Status == "AP").OrderByDescending(y => y.Finalized).FirstOrDefault();
            if (k != null && e != null && k.Certificate) return Certificate(u, k.Description, e.Finalized, true, $"certificado_{e.Id}.pdf");
            var t = s.Track(item);
            var te = s.TrackEnrollments.Where(y => y.UserId == u.Id && y.TrackId == item && y.Status == 2).OrderByDescending(y => y.Finalized).FirstOrDefault();
            if (t != null && te != null && t.AllowCertificate) return Certificate(u, t.Name, te.Finalized, true, $"certificado_trilha_{t.Id}.pdf");
            return Reply.NotFound();
        }

        static Reply Certificate(UserState u, string what, DateTime? when, bool pdf, string file)
        {
            var lines = new[] { $"Certificamos que {u.Rec.Name} concluiu", what, $"em {when:dd/MM/yyyy}.", "Portal de Aprendizagem - Cylalia Treinamentos" };
            if (pdf) return Reply.Bytes(Files.Pdf("Certificado de Conclusão", lines), "application/pdf", file);
            return Reply.Html("Certificado", "<h1>Certificado de Conclusão</h1>" + string.Concat(lines.Select(l => $"<p>{H(l)}</p>")));
        }

        /// <summary>The course player page; opening it starts a not-yet-started enrollment.</summary>
        Reply Player(Ctx c)
        {
            if (c.User == null) return Reply.Unauthorized();
            var e = s.EnrollmentOf(c.User.Id, c.Int("enrollmentID") ?? 0);
            if (e == null) return Reply.NotFound();
            var k = s.Course(e.CourseId);
            if (!Store.IsActive(e)) return Reply.Html(k.ShortName, $"<h1>{H(k.Description)}</h1><p>Matrícula {H(Store.StatusDescription(e.Status))}: o conteúdo não pode ser aberto.</p>");
            if (e.Status == "NS") { e.Status = "DO"; e.Start ??= Store.Now; }
            return Reply.Html(k.ShortName, $"<h1>{H(k.Description)}</h1><p>{H(CourseApi.TypeDescription(k.Type))} - progresso {e.Progress:0}%.</p><p>Lição 1: introdução.</p>");
        }

        /// <summary>The test page; "score" in the query records an attempt.</summary>
        Reply TestContainer(Ctx c)
        {
            if (c.User == null) return Reply.Unauthorized();
            var e = s.EnrollmentOf(c.User.Id, c.Int("enrollmentID") ?? 0);
            var k = e == null ? null : s.Course(e.CourseId);
            var a = k?.Assessments.FirstOrDefault(x => string.Equals(x.Id, c.Str("assessmentID"), StringComparison.OrdinalIgnoreCase));
            if (a == null) return Reply.NotFound();
            var tries = s.Attempts.Where(t => t.EnrollmentId == e.Id && t.AssessmentId == a.Id).ToList();
            var score = c.Dbl("score");
            string result = "";
            if (score.HasValue)
            {
                if (!Store.IsActive(e) || tries.Count >= a.MaxTry || CourseApi.AssessmentStatus(a, tries) == 3)
                    return Reply.Html(a.Description, $"<h1>{H(a.Description)}</h1><p>Não há tentativas disponíveis.</p>", 409);
                s.Attempts.Add(new Attempt { EnrollmentId = e.Id, AssessmentId = a.Id, Score = Math.Clamp(score.Value, 0, 100), When = Store.Now });
                if (e.Status == "NS") { e.Status = "DO"; e.Start ??= Store.Now; }
                result = score >= a.PassingScore ? "<p>Resultado: aprovado.</p>" : "<p>Resultado: nota abaixo da mínima.</p>";
                tries = s.Attempts.Where(t => t.EnrollmentId == e.Id && t.AssessmentId == a.Id).ToList();
            }
            return Reply.Html(a.Description, $"<h1>{H(a.Description)}</h1><p>{H(k.Description)}</p>{result}<p>Tentativas: {tries.Count} de {a.MaxTry}. Nota mínima: {a.PassingScore:0}.</p>" +
                $"<form method=\"get\"><input type=\"hidden\" name=\"assessmentID\" value=\"{H(a.Id)}\"><input type=\"hidden\" name=\"enrollmentID\" value=\"{e.Id}\"><label>Nota <input name=\"score\" type=\"number\"></label><button>Enviar</button></form>");
        }
    }
}
