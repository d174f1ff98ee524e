// Stand-in for the learning-management server: Track, Game, Miles and HistoricCategory controllers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace StandInServer
{
    public static class TrackApi
    {
        // TrackStatus: 0 Enrolled, 1 Available, 2 Approved, 3 Reproved, 4 AwaitingApproval, 5 WaitingServiceReopen, 6 WaitingServiceCreateNew, 7 Canceled, 8 Expired, 99 History
        static readonly Dictionary<string, int> StatusNames = new(StringComparer.OrdinalIgnoreCase)
        {
            ["Enrolled"] = 0, ["Available"] = 1, ["Approved"] = 2, ["Reproved"] = 3, ["AwaitingApproval"] = 4, ["WaitingServiceReopen"] = 5,
            ["WaitingServiceCreateNew"] = 6, ["Canceled"] = 7, ["Expired"] = 8, ["History"] = 99
        };
        static readonly int[] ActiveStatus = { 0, 4, 5, 6 };
        static readonly int[] FinishedStatus = { 2, 3, 7, 8 };
        static string StatusText(int s) => s switch
        {
            0 => "Matriculado", 1 => "Disponível", 2 => "Aprovado", 3 => "Reprovado", 4 => "Aguardando aprovação", 5 => "Aguardando reabertura",
            6 => "Aguardando nova matrícula", 7 => "Cancelado", 8 => "Expirado", _ => "Histórico"
        };

        record Row(TrackRec T, TrackEnrollment E, int Status);

        public static void Register(Dispatcher d)
        {
            // ---- Track ----
            d.Get("Track/GetListTrack", c =>
            {
                int? trackId = c.Int("trackId");
                var filter = (c.Str("trackStatus") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(x => StatusNames.TryGetValue(x.Trim(), out var v) ? v : int.TryParse(x, out var n) ? n : -1).ToList();
                var rows = c.S.Data.Tracks.Where(t => trackId == null || t.Id == trackId)
                    .Where(t => Store.Matches(c.Str("searchText"), t.Name, t.Category, t.ExternalCode))
                    .SelectMany(t => Rows(c.S, c.User, t))
                    .Where(r => filter.Count == 0 || filter.Contains(r.Status) || (filter.Contains(99) && FinishedStatus.Contains(r.Status)) || (filter.Contains(0) && ActiveStatus.Contains(r.Status)))
                    .OrderBy(r => r.T.Category).ThenBy(r => r.T.Name).ThenBy(r => r.E == null ? 1 : 0).ThenByDescending(r => r.E?.EnrollDate ?? DateTime.MinValue);
                return Reply.List(c.Page(rows, "pageNumber", "rowsPage").Select(r => TrackJson(c, r)));
            });
            d.Get("Track/GetTrackItem", c =>
            {
                var t = c.S.Track(c.Int("trackId") ?? 0);
                if (t == null) return Reply.NotFound();
                var rows = Rows(c.S, c.User, t);
                long? ticks = c.Long("enrollDateTicks");
                var r = ticks.HasValue && ticks != 0 ? rows.FirstOrDefault(x => x.E != null && x.E.EnrollDate.Ticks == ticks)
                                                     : rows.FirstOrDefault(x => ActiveStatus.Contains(x.Status)) ?? rows.FirstOrDefault(x => x.Status == 1) ?? rows.LastOrDefault();
                return r == null ? Reply.NotFound() : Reply.Dc(TrackJson(c, r));
            });
            d.Get("Track/GetListTrackItem", c =>
            {
                var t = c.S.Track(c.Int("trackId") ?? 0);
                if (t == null) return Reply.NotFound();
                var e = Enrollment(c, t);
                return Reply.List(t.Structs.Select((s, i) => StructJson(c, t, e, s, $"T:{i}")));
            });
            d.Get("Track/GetTrackDetail", c =>
            {
                var t = c.S.Track(c.Int("trackId") ?? 0);
                if (t == null) return Reply.NotFound();
                var e = Enrollment(c, t);
                if (e == null && (c.Long("enrollDateTicks") ?? 0) != 0 && c.Long("enrollDateTicks") != DateTime.MinValue.Ticks) return Reply.NotFound();
                if (e == null)
                    return Reply.Dc(new { TrackId = t.Id, Progress = 0, Profit = 0, MinProfit = t.MinProfit, NotAllowUserFinalizeEnroll = !t.AllowClose, NeedEnrollmentApproval = t.NeedApproval, AllowClose = false, AllowCancel = false });
                var (progress, profit) = Score(c.S, c.User, t, e);
                return Reply.Dc(new
                {
                    TrackId = t.Id, EnrollDate = Store.F(e.EnrollDate), StartDate = Store.F(e.EnrollDate), EndDate = Store.F(e.EnrollDate.Date.AddDays(180)),
                    Progress = progress, Profit = profit, MinProfit = t.MinProfit, StatusCode = e.Status, StatusDescription = StatusText(e.Status),
                    NotAllowUserFinalizeEnroll = !t.AllowClose, NeedEnrollmentApproval = t.NeedApproval,
                    AllowClose = t.AllowClose && e.Status == 0, AllowCancel = t.AllowCancel && ActiveStatus.Contains(e.Status), FinalizationDate = Store.F(e.Finalized)
                });
            });
            d.Get("Track/TrackEnroll", c =>
            {
                var t = c.S.Track(c.Int("trackId") ?? 0);
                if (t == null) return Reply.NotFound();
                int mainId = c.Int("trackMainId") ?? 0;
                if (mainId > 0 && c.S.Track(mainId) == null) return Reply.Str("Trilha principal não encontrada.");
                if (c.S.TrackEnrollments.Any(x => x.UserId == c.User.Id && x.TrackId == t.Id && ActiveStatus.Contains(x.Status)))
                    return Reply.Str("Você já possui uma matrícula ativa nesta trilha.");
                var now = Store.Now;
                if (c.S.TrackEnrollments.Any(x => x.UserId == c.User.Id && x.TrackId == t.Id && x.EnrollDate == now)) now = now.AddSeconds(1);
                c.S.TrackEnrollments.Add(new TrackEnrollment { UserId = c.User.Id, TrackId = t.Id, EnrollDate = now, Status = t.NeedApproval ? 4 : 0 });
                return Reply.Str("");
            });
            d.Get("Track/TrackCancel", c => Change(c, e => ActiveStatus.Contains(e.Status) ? null : "Somente matrículas ativas podem ser canceladas.", (t, e) => { e.Status = 7; e.Finalized = Store.Now; }));
            d.Get("Track/TrackClose", c => Change(c, e => e.Status != 0 ? "Somente matrículas em andamento podem ser finalizadas." : null, (t, e) =>
            {
                var (progress, profit) = Score(c.S, c.User, t, e);
                e.Progress = progress; e.Profit = profit;
                e.Status = progress >= 1 && profit >= t.MinProfit ? 2 : 3;
                e.Finalized = Store.Now;
            }, requireClose: true));
            d.Get("Track/GetTrackEnrollId", c =>
            {
                var t = c.S.Track(c.Int("trackId") ?? 0);
                if (t == null) return Reply.NotFound();
                var en = CourseEnrollment(c, Enrollment(c, t), c.Int("elementId") ?? 0);
                return Reply.Str((en?.Id ?? 0).ToString(CultureInfo.InvariantCulture));
            });
            d.Get("Track/GetTrackEnrollForChange", c =>
            {
                var t = c.S.Track(c.Int("trackId") ?? 0);
                int elementId = c.Int("elementId") ?? 0;
                if (t == null || (c.Int("elementType") ?? 0) != 0) return Reply.NotFound();
                var e = Enrollment(c, t);
                var active = CourseEnrollment(c, e, elementId);
                return Reply.List(c.S.EnrollmentsOf(c.User.Id).Where(x => x.CourseId == elementId).OrderByDescending(x => x.Created)
                    .Where(x => Store.Matches(c.Str("textSearch"), c.S.ClassById(x.ClassId).cls?.Description))
                    .Select(x => new
                    {
                        StatusCode = Store.StatusNumber(x.Status), StatusDescription = Store.StatusDescription(x.Status), EnrollmentID = x.Id, HistoryID = 0, IsEquiv = false,
                        Info = $"E:{x.Id}", Active = active != null && active.Id == x.Id, Name = c.S.ClassById(x.ClassId).cls?.Description ?? "",
                        FinalizationDate = Store.F(x.Finalized ?? x.Canceled), Progress = x.Progress
                    }));
            });
            d.Get("Track/SetTrackEnrollForChange", c =>
            {
                var t = c.S.Track(c.Int("trackId") ?? 0);
                if (t == null) return Reply.NotFound();
                var e = Enrollment(c, t);
                if (e == null || e.Status != 0) return Reply.Str("A matrícula na trilha não está em andamento.");
                int elementId = c.Int("elementId") ?? 0;
                var info = c.Str("info") ?? "";
                int enrollmentId = info.StartsWith("E:", StringComparison.OrdinalIgnoreCase) && int.TryParse(info[2..], out var i) ? i : 0;
                var en = c.S.EnrollmentOf(c.User.Id, enrollmentId);
                if (en == null || en.CourseId != elementId) return Reply.Str("Matrícula inválida para este item da trilha.");
                e.ActiveEnrollment[elementId] = en.Id;
                return Reply.Str("");
            });
            d.Get("Track/HasTrackNewEnrollForChange", c => Reply.Bool((c.Int("elementType") ?? -1) == 0));
            d.Get("Track/GetEnrolledStatus", c => Reply.Int((c.Int("elementType") ?? -1) == 0 ? 1 : -1));
            d.Get("Track/TrackAccess", c => Reply.Bool(c.User.Rec.TrackAccess));
            d.Get("Track/GetTrackEnrolledHistory", c =>
            {
                var t = c.S.Track(c.Int("trackId") ?? 0);
                if (t == null) return Reply.NotFound();
                return Reply.List(c.S.TrackEnrollments.Where(x => x.UserId == c.User.Id && x.TrackId == t.Id).OrderByDescending(x => x.EnrollDate).Select(x => new
                {
                    EnrollDate = Store.F(x.EnrollDate), Status = x.Status, Progress = (decimal)Math.Round(ActiveStatus.Contains(x.Status) ? Score(c.S, c.User, t, x).progress : x.Progress, 4),
                    FinalizationDate = Store.F(x.Finalized)
                }));
            });

            // ---- Game ----
            d.Get("Game/ListGames", c => Reply.List(c.S.Data.Games.Select(g =>
            {
                var now = DateTime.Now;
                string error = now < c.S.D(g.Start) ? "Este jogo ainda não começou." : now > c.S.D(g.Finish) ? "Este jogo foi encerrado." : "";
                var ranking = Ranking(c, g, null);
                var me = ranking.FirstOrDefault(r => r.isMe);
                var rankings = new List<object>();
                if (me.isMe)
                {
                    var region = ranking.Where(r => r.region == c.User.Rec.Region).ToList();
                    rankings.Add(new { region = c.User.Rec.Region ?? "", position = (long)(region.FindIndex(r => r.isMe) + 1), domainFamily = c.User.Rec.Domain ?? "" });
                    rankings.Add(new { region = "Geral", position = (long)me.position, domainFamily = c.User.Rec.Domain ?? "" });
                }
                double pts = Points(c, g);
                return new
                {
                    gameID = g.Id, name = g.Name, points = pts.ToString("0", CultureInfo.InvariantCulture), hasRankings = g.Players.Count > 0, rankings,
                    conquests = c.User.GamesRegistered.Contains(g.Id) ? g.Badges.Count(b => pts >= b.Points) : 0,
                    userIsRegistered = c.User.GamesRegistered.Contains(g.Id), showAgreement = g.ShowAgreement && !c.User.GameAgreements.Contains(g.Id),
                    urlAgreements = $"{c.InstPrefix}/Web/Lms/Game/GameAgreements.aspx?gameId={g.Id}", urlHelp = $"Web/Lms/Game/GameHelp.aspx?gameId={g.Id}", errorMessage = error
                };
            })));
            d.Get("Game/GetGameInfo", c =>
            {
                var g = c.S.Data.Games.FirstOrDefault(x => x.Id == (c.Int("gameId") ?? 0));
                if (g == null) return Reply.NotFound();
                double pts = Points(c, g);
                var ranking = Ranking(c, g, null);
                return Reply.Dc(new
                {
                    gameID = g.Id, name = g.Name, startDate = $"{c.S.D(g.Start):dd/MM/yyyy}", finishDate = $"{c.S.D(g.Finish):dd/MM/yyyy}",
                    objects = g.Objects.Select(o =>
                    {
                        int st = ObjectStatus(c, g, o);
                        return new
                        {
                            gameLevelID = o.LevelId, gameObjectID = o.GameObjectId, objectID = o.ObjectId, objectName = o.Name, objectType = o.Type,
                            objectTypeResource = o.Type == 1 ? "Curso" : "Documento", conquestedPoints = st == 1 ? o.Points : 0, status = st,
                            statusResource = st == 1 ? "Concluído" : st == 0 ? "Em andamento" : "Não concluído", imageUrl = $"{c.InstPrefix}/Web/Lms/Game/Images/objeto_{o.GameObjectId}.png"
                        };
                    }).ToList(),
                    badges = g.Badges.GroupBy(b => b.Group).Select(grp =>
                    {
                        var b = grp.Where(x => pts >= x.Points).OrderByDescending(x => x.Points).FirstOrDefault() ?? grp.OrderBy(x => x.Points).First();
                        return BadgeJson(c, g, b, pts);
                    }).ToList(),
                    awards = g.Awards.Select(a =>
                    {
                        var inRegion = ranking.Where(r => r.region == a.Region).ToList();
                        int pos = inRegion.FindIndex(r => r.isMe) + 1;
                        return new
                        {
                            gameAwardID = a.Id, region = a.Region, rankingPosition = a.RankingPosition, imageBase64 = Files.PngBase64("premio" + a.Id),
                            conquested = pos > 0 && pos <= a.RankingPosition && pts > 0, Description = a.Description, TotalWinners = a.TotalWinners,
                            Winners = string.Join(", ", inRegion.Take(a.TotalWinners).Select(r => r.name))
                        };
                    }).ToList()
                });
            });
            d.Get("Game/ListGameBadge", c =>
            {
                var g = c.S.Data.Games.FirstOrDefault(x => x.Id == (c.Int("gameId") ?? 0));
                if (g == null) return Reply.NotFound();
                int group = c.Int("groupId") ?? 0; double pts = Points(c, g);
                return Reply.List(g.Badges.Where(b => b.Group == group).OrderBy(b => b.Points).Select(b => BadgeJson(c, g, b, pts)));
            });
            d.Get("Game/ListGamificationUserRankings", c =>
            {
                var g = c.S.Data.Games.FirstOrDefault(x => x.Id == (c.Int("gameId") ?? 0));
                if (g == null) return Reply.NotFound();
                return Reply.List(Ranking(c, g, c.Str("domainFamily")).Select(r => new { position = r.position, userId = r.userId, userName = r.name, points = (decimal)r.points, isMe = r.isMe }));
            });
            d.Get("Game/ConfirmRegistration", c =>
            {
                var g = c.S.Data.Games.FirstOrDefault(x => x.Id == (c.Int("gameId") ?? 0));
                if (g == null) return Reply.NotFound();
                if (g.ShowAgreement && !c.User.GameAgreements.Contains(g.Id)) return Reply.Bool(false);
                c.User.GamesRegistered.Add(g.Id);
                return Reply.Bool(true);
            });
            d.Get("Game/AcceptAgreement", c =>
            {
                var g = c.S.Data.Games.FirstOrDefault(x => x.Id == (c.Int("gameId") ?? 0));
                if (g == null) return Reply.NotFound();
                c.User.GameAgreements.Add(g.Id);
                c.User.GamesRegistered.Add(g.Id);
                return Reply.Bool(true);
            });

            // ---- Miles ----
            d.Get("Miles/GetUserMilesStatement", c => Reply.List(MilesOf(c).Select(m => new
            {
                milesStatementID = m.Id, objectType = m.ObjectType, objectTypeDescription = m.ObjectTypeDescription, objectDescription = m.ObjectDescription,
                milesScore = m.Score, expirationDate = Store.F(c.S.D(m.Expiration)) ?? "", createdDate = Store.F(c.S.D(m.Created)) ?? ""
            })));
            d.Get("Miles/GetUserMilesScore", c => Reply.Int(MilesOf(c).Where(m => (c.S.D(m.Expiration) ?? DateTime.MaxValue) >= DateTime.Today).Sum(m => m.Score)));
            d.Get("Miles/HasTaskMilesScore", c => Reply.Bool(c.User.Rec.MilesTasks));

            // ---- HistoricCategory (the app, NorroTec/src) ----
            d.Get("HistoricCategory/HistoricCategoryAdministrator", c => Reply.Bool(c.User.Rec.HistoricAdmin));
            d.Get("HistoricCategory/HistoricCategoryConsult", c => Reply.Bool(c.User.Rec.HistoricConsult || c.User.Rec.HistoricAdmin));
            d.Get("HistoricCategory/IsManager", c => Reply.Bool(c.User.Rec.HistoricManager));
            d.Get("HistoricCategory/HasAccess", c => Reply.Bool(c.User.Rec.HistoricManager || c.User.Rec.HistoricConsult || c.User.Rec.HistoricAdmin));
            d.Get("HistoricCategory/CanViewHistoryCatalog", c => Reply.Bool(CanView(c, c.S.UserByLogin(c.Str("login")))));
            d.Get("HistoricCategory/GetUserLoginDetail", c =>
            {
                var login = c.Str("login");
                var u = string.IsNullOrWhiteSpace(login) ? c.User : c.S.UserByLogin(login);
                if (u == null || !CanView(c, u)) return Reply.NotFound();
                return Reply.Dc(new
                {
                    UserId = u.Id, UserName = u.Rec.Name, Login = u.Rec.Login, DomainName = u.Rec.Domain ?? "", CPF = u.Rec.Cpf ?? "",
                    BirthDate = DateTime.TryParse(u.Rec.BirthDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out var b) ? b.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) : "",
                    AvatarUrl = AccountApi.AvatarUrl(c, u),
                    Categories = c.S.Data.HistoricCategories.Select(h => new
                    {
                        HistoricCategoryID = h.Id, HistoricCategoryName = h.Name,
                        Items = h.Items.Select(i => HistoricItem(c, u, i)).Where(i => i != null).ToList()
                    }).ToList()
                });
            });
            d.Get("HistoricCategory/GetLastCertificateDetail", c =>
            {
                var u = c.S.Users.TryGetValue(c.Int("userID") ?? 0, out var x) ? x : null;
                if (u == null || !CanView(c, u)) return Reply.NotFound();
                int itemId = c.Int("itemID") ?? 0; string type = (c.Str("itemType") ?? "").ToUpperInvariant();
                if (type == "C")
                {
                    var k = c.S.Course(itemId);
                    var e = c.S.EnrollmentsOf(u.Id).Where(y => y.CourseId == itemId && y.Status == "AP").OrderByDescending(y => y.Finalized).FirstOrDefault();
                    if (k == null || e == null || !k.Certificate) return Reply.Null();
                    return Reply.Dc(new { ID = e.Id, USERID = u.Id, ITEMID = itemId, ITEMTYPE = "C", CERTIFICATEPATH = $"Web/Lms/Certificate/CertificateDownload.ashx?enrollmentID={e.Id}", DESCRIPTION = k.Description, ENROLLMENTID = e.Id });
                }
                if (type == "T")
                {
                    var t = c.S.Track(itemId);
                    var e = c.S.TrackEnrollments.Where(y => y.UserId == u.Id && y.TrackId == itemId && y.Status == 2).OrderByDescending(y => y.Finalized).FirstOrDefault();
                    if (t == null || e == null || !t.AllowCertificate) return Reply.Null();
                    return Reply.Dc(new { ID = t.Id, USERID = u.Id, ITEMID = itemId, ITEMTYPE = "T", CERTIFICATEPATH = $"Web/Lms/Track/TrackCertificateDownload.ashx?trackId={t.Id}&enrollDateTicks={e.EnrollDate.Ticks}", DESCRIPTION = t.Name });
                }
                return Reply.NotFound();
            });
        }

        // ---------- tracks ----------
        /// <summary>One row per enrollment of the user in the track, plus an "Available" row when none is active.</summary>
        static List<Row> Rows(Store s, UserState u, TrackRec t)
        {
            var ens = s.TrackEnrollments.Where(x => x.UserId == u.Id && x.TrackId == t.Id).OrderBy(x => x.EnrollDate).ToList();
            var rows = ens.Select(e => new Row(t, e, e.Status)).ToList();
            if (!ens.Any(e => ActiveStatus.Contains(e.Status))) rows.Add(new Row(t, null, 1));
            return rows;
        }

        /// <summary>The enrollment picked by enrollDateTicks (0 / DateTime.MinValue = none).</summary>
        static TrackEnrollment Enrollment(Ctx c, TrackRec t)
        {
            long ticks = c.Long("enrollDateTicks") ?? 0;
            if (ticks == 0 || ticks == DateTime.MinValue.Ticks) return null;
            return c.S.TrackEnrollments.FirstOrDefault(x => x.UserId == c.User.Id && x.TrackId == t.Id && x.EnrollDate.Ticks == ticks);
        }

        static Reply Change(Ctx c, Func<TrackEnrollment, string> check, Action<TrackRec, TrackEnrollment> apply, bool requireClose = false)
        {
            var t = c.S.Track(c.Int("trackId") ?? 0);
            if (t == null) return Reply.NotFound();
            var e = Enrollment(c, t);
            if (e == null) return Reply.Str("Matrícula na trilha não encontrada.");
            if (requireClose && !t.AllowClose) return Reply.Str("Esta trilha não pode ser finalizada pelo aluno.");
            var msg = check(e);
            if (msg != null) return Reply.Str(msg);
            apply(t, e);
            return Reply.Str("");
        }

        static object TrackJson(Ctx c, Row r)
        {
            bool cert = r.Status == 2 && r.T.AllowCertificate;
            string q = r.E == null ? "" : $"trackId={r.T.Id}&enrollDateTicks={r.E.EnrollDate.Ticks}";
            return new
            {
                TrackId = r.T.Id, ExternalCode = r.T.ExternalCode ?? "", TrackName = r.T.Name, CategoryName = r.T.Category ?? "", EnrollDate = Store.F(r.E?.EnrollDate),
                IconUrl = $"{c.Base}/Web/Lms/Track/GetIcon.ashx?i={r.T.Id}&t=2", Status = r.Status, AllowCertificate = cert,
                UrlCertificateView = cert ? $"Web/Lms/Track/TrackCertificate.aspx?{q}&Token={c.Ticket?.Value}" : "", UrlCertificateDownload = cert ? $"Web/Lms/Track/TrackCertificateDownload.ashx?{q}" : ""
            };
        }

        /// <summary>All elements of a track, sub-track contents flattened in.</summary>
        static IEnumerable<ElementRec> Elements(IEnumerable<StructRec> structs)
        {
            foreach (var s in structs)
            {
                foreach (var i in s.Items)
                {
                    if (i.Type == 3) { foreach (var x in Elements(i.Structs)) yield return x; }
                    else yield return i;
                }
                foreach (var x in Elements(s.SubStructs)) yield return x;
            }
        }

        static bool ElementDone(Store s, UserState u, ElementRec el, TrackEnrollment e) => el.Type switch
        {
            0 => CourseEnrollment(s, u, e, el.Id)?.Status == "AP",
            1 => s.DocumentRead(u, el.Id),
            2 => s.TrackEnrollments.Any(x => x.UserId == u.Id && x.TrackId == el.Id && x.Status == 2),
            _ => false
        };

        /// <summary>Progress (0..1, share of elements done) and profit (0..1, mean result of the course elements finished).</summary>
        static (double progress, double profit) Score(Store s, UserState u, TrackRec t, TrackEnrollment e)
        {
            if (e != null && !ActiveStatus.Contains(e.Status)) return (e.Progress, e.Profit);
            var els = Elements(t.Structs).ToList();
            if (els.Count == 0) return (0, 0);
            double progress = Math.Round((double)els.Count(x => ElementDone(s, u, x, e)) / els.Count, 4);
            var results = els.Where(x => x.Type == 0).Select(x => CourseEnrollment(s, u, e, x.Id)).Where(x => x != null && (x.Status == "AP" || x.Status == "RP")).Select(x => x.Profit / 100.0).ToList();
            return (progress, results.Count == 0 ? 0 : Math.Round(results.Average(), 4));
        }

        static Enrollment CourseEnrollment(Ctx c, TrackEnrollment e, int courseId) => CourseEnrollment(c.S, c.User, e, courseId);
        /// <summary>The course enrollment that counts for a track element: the one chosen with SetTrackEnrollForChange, else the latest.</summary>
        static Enrollment CourseEnrollment(Store s, UserState u, TrackEnrollment e, int courseId)
        {
            if (e != null && e.ActiveEnrollment.TryGetValue(courseId, out var id)) { var chosen = s.EnrollmentOf(u.Id, id); if (chosen != null) return chosen; }
            return s.LatestEnrollment(u.Id, courseId);
        }

        static object StructJson(Ctx c, TrackRec t, TrackEnrollment e, StructRec s, string index)
        {
            bool open = e != null && (e.Status == 0 || e.Status == 2 || e.Status == 3);
            return new
            {
                TrackId = t.Id, StructId = s.Id, StructName = s.Name ?? "", StructIndex = index, Enabled = s.Enabled && open,
                TrackSubStructs = s.SubStructs.Select((x, j) => StructJson(c, t, e, x, $"{index};T:{j}")).ToList(),
                Items = s.Items.Select((el, k) => ItemJson(c, t, e, s, el, $"{index};I:{k}", open && s.Enabled)).ToList()
            };
        }

        static object ItemJson(Ctx c, TrackRec t, TrackEnrollment e, StructRec s, ElementRec el, string index, bool enabled)
        {
            string name = el.Name; int statusCode = 0; string statusText = "Não iniciado"; double progress = 0; byte? statusForUser = null; bool changeEnroll = false;
            object track = null; object sub = null; string message = "";
            switch (el.Type)
            {
                case 0:
                    var k = c.S.Course(el.Id); name ??= k?.Description ?? $"Curso {el.Id}";
                    var en = CourseEnrollment(c, e, el.Id);
                    if (en != null) { statusCode = Store.StatusNumber(en.Status); statusText = Store.StatusDescription(en.Status); progress = en.Progress; statusForUser = (byte)statusCode; }
                    changeEnroll = c.S.EnrollmentsOf(c.User.Id).Count(x => x.CourseId == el.Id) > 1;
                    if (k != null && !k.Mobile) message = "Conteúdo indisponível no aplicativo.";
                    break;
                case 1:
                    var dcm = c.S.Document(el.Id); name ??= dcm?.Title ?? $"Documento {el.Id}";
                    if (c.S.DocumentRead(c.User, el.Id)) { statusCode = 2; statusText = "Concluído"; progress = 100; }
                    break;
                case 2:
                    var tt = c.S.Track(el.Id); name ??= tt?.Name ?? $"Trilha {el.Id}";
                    if (tt != null)
                    {
                        var rows = Rows(c.S, c.User, tt);
                        var r = rows.FirstOrDefault(x => ActiveStatus.Contains(x.Status)) ?? rows.LastOrDefault(x => x.E != null) ?? rows.Last();
                        track = TrackJson(c, r);
                        statusCode = r.Status == 2 ? 2 : ActiveStatus.Contains(r.Status) ? 1 : 0; statusText = StatusText(r.Status);
                        progress = Math.Round(Score(c.S, c.User, tt, r.E).progress * 100, 2);
                    }
                    break;
                case 3:
                    name ??= "Subtrilha";
                    var inner = Elements(el.Structs).ToList();
                    int done = inner.Count(x => ElementDone(c.S, c.User, x, e));
                    progress = inner.Count == 0 ? 0 : Math.Round(100.0 * done / inner.Count, 2);
                    statusCode = done == 0 ? 0 : done == inner.Count ? 2 : 1; statusText = statusCode == 2 ? "Concluído" : statusCode == 1 ? "Em andamento" : "Não iniciado";
                    sub = new { TrackSubId = el.Id, StructIndex = index, TrackStruct = el.Structs.Select((x, m) => StructJson(c, t, e, x, $"{index};T:{m}")).ToList() };
                    break;
            }
            return new
            {
                TrackId = t.Id, StructId = s.Id, ElementId = el.Id, ElementName = name, ElementType = el.Type,
                ElementTypeName = el.Type switch { 0 => "Curso", 1 => "Documento", 2 => "Trilha", _ => name },
                StatusCode = statusCode, StatusDescription = statusText, Progress = progress, Message = message,
                IconUrl = $"{c.Base}/Web/Lms/Track/Images/elemento_{el.Type}.png", SubTrack = sub, Enabled = enabled, EnabledForUser = enabled,
                StatusForUser = statusForUser, AllowChangeEnroll = el.Type == 0 && changeEnroll, Track = track
            };
        }

        // ---------- games ----------
        static int ObjectStatus(Ctx c, GameRec g, GameObjectRec o)
        {
            bool done = o.Type == 1 ? c.S.CourseDone(c.User, o.ObjectId) : c.S.DocumentRead(c.User, o.ObjectId);
            if (done) return 1;
            return DateTime.Now > c.S.D(g.Finish) ? 2 : 0;
        }
        static double Points(Ctx c, GameRec g) => c.User.GamesRegistered.Contains(g.Id) ? g.Objects.Where(o => ObjectStatus(c, g, o) == 1).Sum(o => o.Points) : 0;

        static object BadgeJson(Ctx c, GameRec g, BadgeRec b, double pts)
        {
            int inGroup = g.Badges.Count(x => x.Group == b.Group);
            return new
            {
                gameID = g.Id, gameBadgeID = b.Id, group = b.Group, name = b.Name, points = b.Points, createdDate = Store.F(c.S.D(b.Created)) ?? Store.F(c.S.D(g.Start)),
                imageBase64 = Files.PngBase64("selo" + b.Id), conquested = pts >= b.Points, totalBadges = inGroup, isGrouped = inGroup > 1
            };
        }

        /// <summary>Ranking of the game: the players in the data file plus the registered users with their computed points.</summary>
        static List<(int position, int userId, string name, double points, string region, bool isMe)> Ranking(Ctx c, GameRec g, string domainFamily)
        {
            var all = g.Players.Select(p => (p.UserId, p.Name, p.Points, p.Region, p.DomainFamily, me: false)).ToList();
            foreach (var u in c.S.Users.Values.Where(u => u.GamesRegistered.Contains(g.Id)))
            {
                var pts = g.Objects.Where(o => (o.Type == 1 ? c.S.CourseDone(u, o.ObjectId) : c.S.DocumentRead(u, o.ObjectId))).Sum(o => o.Points);
                all.Add((u.Id, u.Rec.Name, pts, u.Rec.Region, u.Rec.Domain, me: u.Id == c.User.Id));
            }
            return all.Where(p => string.IsNullOrEmpty(domainFamily) || string.Equals(p.DomainFamily, domainFamily, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(p => p.Points).ThenBy(p => p.Name)
                .Select((p, i) => (i + 1, p.UserId, p.Name, p.Points, p.Region, p.me)).ToList();
        }

        // ---------- miles ----------
        static IEnumerable<MilesRec> MilesOf(Ctx c) => c.S.Data.Miles.Where(m => string.Equals(m.Login, c.User.Rec.Login, StringComparison.OrdinalIgnoreCase));

        // ---------- historic categories ----------
        static bool CanView(Ctx c, UserState target)
        {
            if (target == null) return false;
            var me = c.User.Rec;
            return target.Id == c.User.Id || me.HistoricAdmin || (me.HistoricManager && me.Subordinates.Contains(target.Rec.Login, StringComparer.OrdinalIgnoreCase));
        }

        static object HistoricItem(Ctx c, UserState u, HistoricItemRec i)
        {
            string due = c.S.D(i.Due)?.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) ?? "";
            if (string.Equals(i.Type, "C", StringComparison.OrdinalIgnoreCase))
            {
                var k = c.S.Course(i.Id); if (k == null) return null;
                var e = c.S.EnrollmentsOf(u.Id).Where(x => x.CourseId == k.Id && x.Status == "AP").OrderBy(x => x.Finalized).LastOrDefault() ?? c.S.LatestEnrollment(u.Id, k.Id);
                string status = e == null ? "Pendente" : Store.StatusDescription(e.Status);
                string color = e == null ? "#C62828" : e.Status == "AP" ? "#2E7D32" : Store.IsActive(e) ? "#F9A825" : "#757575";
                return new { ItemID = k.Id, ItemName = k.Description, ItemType = "C", DueDate = due, ItemStatus = status, ItemStatusColor = color, ItemFinalizationDate = e?.Finalized?.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) ?? "" };
            }
            var t = c.S.Track(i.Id); if (t == null) return null;
            var te = c.S.TrackEnrollments.Where(x => x.UserId == u.Id && x.TrackId == t.Id).OrderBy(x => x.Status == 2 ? 1 : 0).ThenBy(x => x.EnrollDate).LastOrDefault();
            return new
            {
                ItemID = t.Id, ItemName = t.Name, ItemType = "T", DueDate = due, ItemStatus = te == null ? "Pendente" : StatusText(te.Status),
                ItemStatusColor = te == null ? "#C62828" : te.Status == 2 ? "#2E7D32" : ActiveStatus.Contains(te.Status) ? "#F9A825" : "#757575",
                ItemFinalizationDate = te?.Finalized?.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) ?? ""
            };
        }
    }
}
