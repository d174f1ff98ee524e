// Stand-in for the learning-management server: the content read from data.json and the in-memory state (users, tickets, enrollments, reads, uploads).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace StandInServer
{
    // ---------- content (data.json) ----------
    public class Data
    {
        public int TicketHours = 24;
        public List<ServerRec> Servers = new();
        public JsonObject SysInfo;
        public JsonObject Customization;
        public Dictionary<string, string> Params = new();
        public string PushAppId;
        public List<IdText> CancelReasons = new();
        public List<UserRec> Users = new();
        public List<CategoryRec> CourseCategories = new();
        public List<CourseRec> Courses = new();
        public List<EnrollmentRec> Enrollments = new();
        public LibraryRec Library = new();
        public List<NewsRec> News = new();
        public List<NewsLinkRec> NewsLinks = new();
        public List<NotificationRec> Notifications = new();
        public List<LoginId> ClickedNotifications = new();
        public List<GameRec> Games = new();
        public List<MilesRec> Miles = new();
        public List<QrRec> QrCodes = new();
        public List<TrackRec> Tracks = new();
        public List<TrackEnrollmentRec> TrackEnrollments = new();
        public List<HistoricCategoryRec> HistoricCategories = new();
    }

    public class ServerRec { public string Id, Pin, Http, Https, Instance, Version; }
    public class IdText { public int Id; public string Description; }
    public class LoginId { public string Login; public int Id; }

    public class UserRec
    {
        public int Id; public string Login, Password, Name, Email, Cpf, BirthDate, Occupation, ManagerLogin, Domain, Region;
        public bool CanPublishVideo, MilesTasks, TrackAccess, LibraryCategoryPage, MustChangePassword, AgreementPending;
        public bool HistoricManager, HistoricConsult, HistoricAdmin;
        public List<string> Subordinates = new();
        public AccessPeriodRec AccessPeriod;
    }
    public class AccessPeriodRec { public string Start, End, Content; }

    public class CategoryRec { public int Id; public string Name; public List<CategoryRec> SubCategories = new(); }

    public class CourseRec
    {
        public int Id; public string Description, ShortName, Type, Icon, Banner, PublishedBaseDir;
        public int SubCategoryId; public bool CanDownload, Certificate, AllowTerminate; public bool Mobile = true;
        public double MinProgress, MinProfit;
        public List<string> Tags = new();
        public CoverRec Cover;
        public List<ClassRec> Classes = new();
        public List<AssessmentRec> Assessments = new();
        public List<CourseFileRec> Files = new();
    }
    public class CoverRec { public string Description, Objectives, Program, Bibliography, Audience; }
    public class ClassRec
    {
        public int Id; public string ExternalCode, Description, FullDescription, Start, End;
        public int DaysToComplete; public bool NeedsApproval;
        public List<string> Instructors = new();
        public AddressRec Address;
        public List<MeetingRec> Meetings = new();
    }
    public class AddressRec { public string Locale, Address1, Address2, Address3, City, State, ZipCode, Notes, TimeZone; }
    public class MeetingRec { public int Id; public string Subject, Description, Start, End, Instructors, Notes; public AddressRec Address; }
    public class AssessmentRec { public string Id, Description, Type; public bool Required; public double PassingScore; public int MaxTry; }
    public class CourseFileRec { public string Description, FileName, FileSize, ContentType, Uploaded; }

    public class EnrollmentRec
    {
        public int Id; public string Login, Status, Created, Start, Expire, Finalized, Canceled;
        public int ClassId; public double Progress, Profit;
    }

    public class LibraryRec
    {
        public List<IdText> Libraries = new();
        public List<DocCategoryRec> Categories = new();
        public List<DocumentRec> Documents = new();
    }
    public class DocCategoryRec { public int Id; public int? ParentId; public string Name, Image; public bool ShowIcon; }
    public class DocumentRec
    {
        public int Id, LibraryId, CategoryId, MediaServerId;
        public string Title, Keywords, Description, Type, Ext, Author, MediaTitle, PublishDate, Body;
        public bool BroadcastRunning; public bool Mobile = true;
        public List<string> Tags = new();
        public VideoRec Video;
    }
    public class VideoRec { public string MediaTime, Thumbnail; public double? Rating; }

    public class NewsRec { public int Id, Hits, Comments; public string Category, Title, Author, PublishDate, Cover, Body; public double Rating; }
    public class NewsLinkRec { public string Code; public int Type, Id; }
    public class NotificationRec { public int Id; public string Login, PostDate, Sender, Subject, Content; }

    public class GameRec
    {
        public int Id; public string Name, Start, Finish; public bool ShowAgreement;
        public List<string> Registered = new();
        public List<GameObjectRec> Objects = new();
        public List<BadgeRec> Badges = new();
        public List<AwardRec> Awards = new();
        public List<PlayerRec> Players = new();
    }
    public class GameObjectRec { public int LevelId, GameObjectId, ObjectId, Type; public string Name; public double Points; }
    public class BadgeRec { public int Id, Group; public string Name, Created; public double Points; }
    public class AwardRec { public int Id, RankingPosition, TotalWinners; public string Region, Description; }
    public class PlayerRec { public int UserId; public string Name, Region, DomainFamily; public double Points; }

    public class MilesRec { public int Id, ObjectType, Score; public string Login, ObjectTypeDescription, ObjectDescription, Expiration, Created; }
    public class QrRec { public string Code, Content, FailMessage; public int Type; }

    public class TrackRec
    {
        public int Id; public string ExternalCode, Name, Category;
        public bool AllowCertificate, AllowCancel, AllowClose, NeedApproval; public double MinProfit;
        public List<StructRec> Structs = new();
    }
    public class StructRec { public int Id; public string Name; public bool Enabled = true; public List<ElementRec> Items = new(); public List<StructRec> SubStructs = new(); }
    public class ElementRec { public int Type, Id; public string Name; public List<StructRec> Structs = new(); }
    public class TrackEnrollmentRec { public string Login, EnrollDate, Finalized; public int TrackId, Status; public double Progress, Profit; }

    public class HistoricCategoryRec { public int Id; public string Name; public List<HistoricItemRec> Items = new(); }
    public class HistoricItemRec { public string Type, Due; public int Id; }

    // ---------- state ----------
    public class Ticket { public string Value; public int UserId; public DateTime Created; public int Hours; public bool Expired => DateTime.UtcNow > Created.AddHours(Hours); }

    public class Enrollment
    {
        public int Id, UserId, CourseId, ClassId; public string Status; public double Progress, Profit;
        public DateTime Created; public DateTime? Start, Expire, Finalized, Canceled; public int? CancelCode; public string Guid;
    }
    public class ApprovalRequest { public int UserId, ClassId; public DateTime Created; }
    public class Attempt { public int EnrollmentId; public string AssessmentId; public double Score; public DateTime When; }
    public class TrackEnrollment
    {
        public int UserId, TrackId; public DateTime EnrollDate; public int Status; public double Progress, Profit; public DateTime? Finalized;
        public Dictionary<int, int> ActiveEnrollment = new(); // course element id -> enrollment id that counts
    }
    public class Upload { public string Guid; public int UserId; public string FileName; public MemoryStream Bytes = new(); public int Chunks; public bool Confirmed; public string Title, Description, Keywords; }
    public class ScormState { public string Value; public DateTime Date; }
    public class Presence { public int UserId, ClassId, MeetingId; public DateTime When; }

    public class UserState
    {
        public UserRec Rec;
        public string Password;
        public bool MustChangePassword, AgreementPending;
        public bool? AgreementAccepted;
        public DateTime? AccessStart, AccessEnd; public string AccessContent;
        public HashSet<int> ClickedNotifications = new();
        public HashSet<int> ReadNews = new();
        public Dictionary<int, double> DocumentHits = new();   // document id -> highest percentage
        public HashSet<int> GamesRegistered = new();
        public HashSet<int> GameAgreements = new();
        public HashSet<string> PushTokens = new();
        public List<DateTime> LostPasswordRequests = new();
        public int Id => Rec.Id;
    }

    public class Store
    {
        public Data Data;
        public string Self;
        public readonly DateTime Today = DateTime.Today;
        public Dictionary<int, UserState> Users = new();
        public Dictionary<string, Ticket> Tickets = new();
        public List<Enrollment> Enrollments = new();
        public List<ApprovalRequest> Approvals = new();
        public List<Attempt> Attempts = new();
        public List<TrackEnrollment> TrackEnrollments = new();
        public Dictionary<string, Upload> Uploads = new();
        public Dictionary<string, ScormState> Scorm = new();
        public List<Presence> Presences = new();
        public Dictionary<int, int> NewsHits = new();
        public List<object> Accesses = new();
        public int NextEnrollmentId = 5000, NextUserId = 900, NextTrackingId = 1;

        public static readonly JsonSerializerOptions ReadOptions = new() { PropertyNameCaseInsensitive = true, IncludeFields = true, ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };

        public static Store Load(string path, string self)
        {
            var text = File.ReadAllText(path).Replace("{self}", self);
            var s = new Store { Data = JsonSerializer.Deserialize<Data>(text, ReadOptions), Self = self };
            s.Init();
            return s;
        }

        void Init()
        {
            foreach (var u in Data.Users) AddUser(u);
            foreach (var e in Data.Enrollments)
            {
                var u = UserByLogin(e.Login); var c = ClassById(e.ClassId);
                if (u == null || c.course == null) continue;
                Enrollments.Add(new Enrollment
                {
                    Id = e.Id, UserId = u.Id, CourseId = c.course.Id, ClassId = e.ClassId, Status = e.Status, Progress = e.Progress, Profit = e.Profit,
                    Created = D(e.Created) ?? Today, Start = D(e.Start), Expire = D(e.Expire), Finalized = D(e.Finalized), Canceled = D(e.Canceled), Guid = NewGuid(e.Id)
                });
            }
            foreach (var c in Data.ClickedNotifications) UserByLogin(c.Login)?.ClickedNotifications.Add(c.Id);
            foreach (var g in Data.Games) foreach (var l in g.Registered) { var u = UserByLogin(l); if (u != null) { u.GamesRegistered.Add(g.Id); u.GameAgreements.Add(g.Id); } }
            foreach (var t in Data.TrackEnrollments)
            {
                var u = UserByLogin(t.Login); if (u == null) continue;
                TrackEnrollments.Add(new TrackEnrollment { UserId = u.Id, TrackId = t.TrackId, EnrollDate = D(t.EnrollDate) ?? Today, Status = t.Status, Progress = t.Progress, Profit = t.Profit, Finalized = D(t.Finalized) });
            }
            foreach (var n in Data.News) NewsHits[n.Id] = n.Hits;
        }

        public UserState AddUser(UserRec u)
        {
            var st = new UserState
            {
                Rec = u, Password = u.Password, MustChangePassword = u.MustChangePassword, AgreementPending = u.AgreementPending,
                AccessStart = D(u.AccessPeriod?.Start), AccessEnd = D(u.AccessPeriod?.End), AccessContent = u.AccessPeriod?.Content
            };
            Users[u.Id] = st;
            return st;
        }

        static string NewGuid(int seed) => new Guid(MD5.HashData(Encoding.UTF8.GetBytes("enrollment-" + seed))).ToString();

        // ---------- dates ----------
        static readonly Regex Rel = new(@"^([+-]\d+)d(?:\s+(\d{1,2}):(\d{2}))?$");
        /// <summary>"+3d 09:00" = start day + 3 days at 09:00; "-10d" = start day - 10 days at 08:00; otherwise an ISO date.</summary>
        public DateTime? D(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return null;
            var m = Rel.Match(s.Trim());
            if (m.Success)
            {
                var d = Today.AddDays(int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture));
                return m.Groups[2].Success ? d.AddHours(int.Parse(m.Groups[2].Value)).AddMinutes(int.Parse(m.Groups[3].Value)) : d.AddHours(8);
            }
            return DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }
        public static string F(DateTime? d) => d?.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        public static DateTime Now { get { var n = DateTime.Now; return new DateTime(n.Ticks - n.Ticks % TimeSpan.TicksPerSecond); } }

        // ---------- lookups ----------
        public UserState UserByLogin(string login) => string.IsNullOrEmpty(login) ? null : Users.Values.FirstOrDefault(u => string.Equals(u.Rec.Login, login.Trim(), StringComparison.OrdinalIgnoreCase));
        public CourseRec Course(int id) => Data.Courses.FirstOrDefault(c => c.Id == id);
        public (CourseRec course, ClassRec cls) ClassById(int id)
        {
            foreach (var c in Data.Courses) foreach (var k in c.Classes) if (k.Id == id) return (c, k);
            return (null, null);
        }
        public (CourseRec course, ClassRec cls, MeetingRec meeting) MeetingById(int id)
        {
            foreach (var c in Data.Courses) foreach (var k in c.Classes) foreach (var m in k.Meetings) if (m.Id == id) return (c, k, m);
            return (null, null, null);
        }
        public DocumentRec Document(int id) => Data.Library.Documents.FirstOrDefault(d => d.Id == id);
        public TrackRec Track(int id) => Data.Tracks.FirstOrDefault(t => t.Id == id);
        public (CategoryRec cat, CategoryRec sub) SubCategory(int subId)
        {
            foreach (var c in Data.CourseCategories) foreach (var s in c.SubCategories) if (s.Id == subId) return (c, s);
            return (null, null);
        }
        public bool KnownInstance(string inst) => Data.Servers.Any(s => !string.IsNullOrEmpty(s.Instance) && string.Equals(s.Instance, inst, StringComparison.OrdinalIgnoreCase));

        // ---------- tickets ----------
        public string IssueTicket(UserState u)
        {
            var hours = Math.Clamp(Data.TicketHours, 0, 999);
            var value = Convert.ToHexString(RandomNumberGenerator.GetBytes(20)).ToLowerInvariant();
            Tickets[value] = new Ticket { Value = value, UserId = u.Id, Created = DateTime.UtcNow, Hours = hours };
            return value + hours.ToString("000", CultureInfo.InvariantCulture);
        }
        /// <summary>The ticket as the client sends it (without the 3 lifetime digits); null if unknown or expired.</summary>
        public Ticket ValidTicket(string value)
        {
            if (string.IsNullOrEmpty(value) || !Tickets.TryGetValue(value.Trim(), out var t) || t.Expired) return null;
            return t;
        }

        // ---------- enrollments ----------
        public static readonly string[] Active = { "DO", "NS", "UN" };
        public static bool IsActive(Enrollment e) => Active.Contains(e.Status);

        /// <summary>Active enrollments whose expiry date has passed become EX when read.</summary>
        public void Refresh(Enrollment e)
        {
            if (IsActive(e) && e.Expire.HasValue && e.Expire.Value < DateTime.Now) { e.Status = "EX"; e.Finalized ??= e.Expire; }
        }
        public IEnumerable<Enrollment> EnrollmentsOf(int userId)
        {
            foreach (var e in Enrollments.Where(x => x.UserId == userId).ToList()) { Refresh(e); yield return e; }
        }
        public Enrollment EnrollmentOf(int userId, int enrollmentId)
        {
            var e = Enrollments.FirstOrDefault(x => x.Id == enrollmentId && x.UserId == userId);
            if (e != null) Refresh(e);
            return e;
        }
        public Enrollment LatestEnrollment(int userId, int courseId) =>
            EnrollmentsOf(userId).Where(e => e.CourseId == courseId).OrderBy(e => e.Created).ThenBy(e => e.Id).LastOrDefault();

        public Enrollment CreateEnrollment(UserState u, CourseRec c, ClassRec k)
        {
            var now = Now;
            var e = new Enrollment
            {
                Id = NextEnrollmentId++, UserId = u.Id, CourseId = c.Id, ClassId = k.Id, Status = "NS", Created = now,
                Expire = k.DaysToComplete > 0 ? now.Date.AddDays(k.DaysToComplete + 1).AddSeconds(-1) : D(k.End)
            };
            e.Guid = NewGuid(e.Id);
            Enrollments.Add(e);
            return e;
        }

        public static string StatusDescription(string code) => code switch
        {
            "DO" => "Em andamento", "NS" => "Não iniciado", "UN" => "Incompleto", "AP" => "Aprovado", "RP" => "Reprovado",
            "EX" => "Expirado", "NV" => "Não avaliado", "BL" => "Bloqueado", "X" => "Cancelado", _ => code ?? ""
        };
        public static int StatusPriority(string code) => code switch { "DO" => 1, "NS" => 2, "UN" => 3, "AP" => 4, "RP" => 5, "EX" => 6, "NV" => 7, "BL" => 8, "X" => 9, _ => 5 };
        /// <summary>Numeric status used by the track "change enrollment" screens (1 = in progress).</summary>
        public static int StatusNumber(string code) => code switch { "DO" or "NS" or "UN" => 1, "AP" => 2, "RP" => 3, "X" => 4, "EX" => 5, _ => 0 };

        /// <summary>Availability of a class for a user (TypeCourseAvaliabilityStatus) and the message shown when it can't be taken.</summary>
        public (int status, string message) ClassAvailability(UserState u, CourseRec c, ClassRec k)
        {
            var mine = EnrollmentsOf(u.Id).Where(e => e.CourseId == c.Id).ToList();
            var activeHere = mine.FirstOrDefault(e => e.ClassId == k.Id && IsActive(e));
            if (activeHere != null) return (10, "");
            if (mine.Any(e => IsActive(e))) return (10, "Você já possui uma matrícula ativa em outra turma deste curso.");
            if (Approvals.Any(a => a.UserId == u.Id && a.ClassId == k.Id)) return (1, "Sua solicitação de inscrição aguarda a aprovação do gestor.");
            var end = D(k.End); var start = D(k.Start);
            if (end.HasValue && end.Value < DateTime.Now) return (0, "As inscrições desta turma estão encerradas.");
            if (start.HasValue && start.Value > DateTime.Now.AddDays(60)) return (5, "As inscrições desta turma ainda não abriram.");
            if (k.NeedsApproval) return (1, "");
            if (mine.Any(e => e.Status == "AP")) return (11, "");
            return (2, "");
        }

        // ---------- documents / tracks progress ----------
        public bool DocumentRead(UserState u, int docId) => u.DocumentHits.ContainsKey(docId);
        public bool CourseDone(UserState u, int courseId) => EnrollmentsOf(u.Id).Any(e => e.CourseId == courseId && e.Status == "AP");

        public static string Norm(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            var d = s.Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder();
            foreach (var ch in d) if (CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark) sb.Append(char.ToUpperInvariant(ch));
            return sb.ToString();
        }
        public static readonly IComparer<string> TextOrder = Comparer<string>.Create((a, b) => string.CompareOrdinal(Norm(a), Norm(b)));
        /// <summary>Case- and accent-insensitive "contains" over several fields; an empty search matches everything.</summary>
        public static bool Matches(string search, params string[] fields)
        {
            var q = Norm(search).Trim();
            if (q.Length == 0) return true;
            return fields.Any(f => Norm(f).Contains(q));
        }
    }
}
