// Stand-in for the learning-management server: Course, CourseCustom, Assessment and Meeting controllers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace StandInServer
{
    public static class CourseApi
    {
        public static void Register(Dispatcher d)
        {
            d.Get("Course/GetListCourseType", c => Reply.List(c.S.Data.Courses.Select(k => k.Type).Distinct().OrderBy(t => TypeOrder(t)), dc: false));
            d.Get("Course/IsCourseMobile", c => { var k = c.S.Course(c.Int("courseId") ?? 0); return k == null ? Reply.NotFound() : Reply.Bool(k.Mobile); });
            d.Get("Course/GetListAllEnrollments", ListAllEnrollments);
            d.Get("CourseCustom/GetListAllEnrollments", ListAllEnrollments);
            d.Get("Course/GetCourseAllEnrollments", c =>
            {
                var k = c.S.Course(c.Int("courseId") ?? 0);
                if (k == null) return Reply.NotFound();
                var json = CourseJson(c, c.User, k, c.Int("enrollmentId") > 0 ? c.Int("enrollmentId") : null);
                return json == null ? Reply.NotFound() : Reply.Json(json);
            });
            d.Get("Course/GetListClassEnrollmentHistory", c =>
            {
                var k = c.S.Course(c.Int("courseId") ?? 0);
                if (k == null) return Reply.NotFound();
                return Reply.List(c.S.EnrollmentsOf(c.User.Id).Where(e => e.CourseId == k.Id).OrderByDescending(e => e.Created).ThenByDescending(e => e.Id)
                    .Select(e => EnrollClassJson(c, c.User, k, e)), dc: false);
            });
            d.Get("Course/GetListEnrollmentAssessment", c =>
            {
                var e = c.S.EnrollmentOf(c.User.Id, c.Int("enrollmentID") ?? 0);
                if (e == null) return Reply.NotFound();
                var k = c.S.Course(e.CourseId);
                // The current assessment (the first still to take) is named on every row: the client shows it when another row is tapped.
                var currentOne = !Store.IsActive(e) ? null : k.Assessments.FirstOrDefault(a =>
                {
                    var tries = c.S.Attempts.Where(t => t.EnrollmentId == e.Id && t.AssessmentId == a.Id).ToList();
                    return AssessmentStatus(a, tries) != 3 && tries.Count < a.MaxTry;
                });
                return Reply.List(k.Assessments.Select(a =>
                {
                    var tries = c.S.Attempts.Where(t => t.EnrollmentId == e.Id && t.AssessmentId == a.Id).ToList();
                    int status = AssessmentStatus(a, tries);
                    bool current = a == currentOne;
                    return new
                    {
                        assessmentID = a.Id, description = a.Description, assessmentType = a.Type, required = a.Required, passingScore = a.PassingScore,
                        score = tries.Count == 0 ? 0 : tries.Max(t => t.Score), lastTryNumber = tries.Count, maxTryNumber = a.MaxTry,
                        statusCode = status, statusName = AssessmentStatusName(status), isCurrentAssessment = current, currentAssessment = currentOne?.Description ?? "",
                        enrollmentGuid = e.Guid
                    };
                }), dc: false);
            });
            d.Get("Course/GetEnrollmentAssessmentTestContainer", c =>
            {
                var e = c.S.EnrollmentOf(c.User.Id, c.Int("enrollmentID") ?? 0);
                var k = e == null ? null : c.S.Course(e.CourseId);
                var a = k?.Assessments.FirstOrDefault(x => string.Equals(x.Id, c.Str("assessmentID"), StringComparison.OrdinalIgnoreCase));
                if (a == null || !Store.IsActive(e)) return Reply.NotFound();
                var tries = c.S.Attempts.Where(t => t.EnrollmentId == e.Id && t.AssessmentId == a.Id).ToList();
                if (AssessmentStatus(a, tries) == 3 || tries.Count >= a.MaxTry) return Reply.NotFound();
                return Reply.Str(TestUrl(a, e));
            });
            d.Get("Course/GetEnrollUrl", c =>
            {
                var e = c.S.EnrollmentOf(c.User.Id, c.Int("enrollmentID") ?? 0);
                if (e == null) return Reply.NotFound();
                var k = c.S.Course(e.CourseId);
                string error = e.Status switch
                {
                    "X" => "Esta matrícula foi cancelada.",
                    "EX" => "O prazo desta matrícula expirou.",
                    "BL" => "Esta matrícula está bloqueada.",
                    _ => ""
                };
                string page = k.Type == "VID" ? "VideoPlayer.aspx" : k.Type == "ASS" ? "AssessmentPlayer.aspx" : "CoursePlayer.aspx";
                return Reply.Json(new { url = $"Web/Lms/Player/{page}?enrollmentID={e.Id}&courseID={k.Id}", @params = "&origem=mobile", errorMessage = error });
            });
            d.Get("Course/GetEnrollAddress", c =>
            {
                var e = c.S.EnrollmentOf(c.User.Id, c.Int("enrollmentID") ?? 0);
                var a = e == null ? null : c.S.ClassById(e.ClassId).cls?.Address;
                return a == null ? Reply.NotFound() : Reply.Json(AddressJson(a));
            });
            d.Get("Course/GetEnrollAddressByMeetingID", c =>
            {
                var (_, k, m) = c.S.MeetingById(c.Int("meetingID") ?? 0);
                var a = m?.Address ?? k?.Address;
                return a == null ? Reply.NotFound() : Reply.Json(AddressJson(a));
            });
            d.Get("Course/GetEnrollInfo", c =>
            {
                var e = c.S.EnrollmentOf(c.User.Id, c.Int("enrollmentID") ?? 0);
                if (e == null) return Reply.NotFound();
                var (_, k) = c.S.ClassById(e.ClassId);
                return Reply.Json(new
                {
                    classDescription = k.Description, status = Store.StatusDescription(e.Status),
                    createDate = Store.F(e.Created), startDate = Store.F(e.Start ?? c.S.D(k.Start)), expireDate = Store.F(e.Expire), finalizationDate = Store.F(e.Finalized),
                    address = k.Address == null ? null : AddressJson(k.Address),
                    listEnrollMeeting = k.Meetings.OrderBy(m => c.S.D(m.Start)).Select(m => new
                    {
                        meetingID = m.Id, subject = m.Subject, description = m.Description ?? "",
                        localStartDate = Store.F(c.S.D(m.Start)), localEndDate = Store.F(c.S.D(m.End)),
                        timeZonePhysicalDateMeetingDescription = $"{c.S.D(m.Start):dd/MM/yyyy HH:mm} - {c.S.D(m.End):HH:mm} (horário de Brasília)",
                        instructors = m.Instructors ?? "", notes = m.Notes ?? "", timeZoneDescription = "(UTC-03:00) Brasília",
                        address = m.Address == null ? null : AddressJson(m.Address)
                    }).ToList()
                });
            });
            d.Get("Course/GetListCatalogs", c => Reply.List(c.S.Data.Courses.Select(k =>
            {
                var (cat, sub) = c.S.SubCategory(k.SubCategoryId);
                return new
                {
                    catalogID = k.Id, domainID = 1, categoryID = cat?.Id ?? 0, categoryDescription = cat?.Name ?? "", subCategoryID = sub?.Id ?? 0, subCategoryDescription = sub?.Name ?? "",
                    courseID = k.Id, courseType = k.Type, courseLongName = k.Description, courseShortName = k.ShortName, courseExternalCode = k.Classes.FirstOrDefault()?.ExternalCode ?? "",
                    version = 1, objectives = k.Cover?.Objectives ?? ""
                };
            }), dc: false));
            d.Get("Course/GetListClasses", c =>
            {
                var k = c.S.Course(c.Int("courseID") ?? 0);
                if (k == null) return Reply.NotFound();
                var items = k.Classes.Where(x => Store.Matches(c.Str("textSearch"), x.Description, x.ExternalCode, x.FullDescription)).Select(x => ClassJson(c, c.User, k, x));
                return Reply.List(c.Page(items, "pageIndex", "pageCount"), dc: false);
            });
            d.Get("Course/CreateEnrollStudent", c =>
            {
                var (k, x) = c.S.ClassById(c.Int("classId") ?? 0);
                if (k == null) return Reply.NotFound();
                var (status, message) = c.S.ClassAvailability(c.User, k, x);
                if (status != 2 && status != 11)
                {
                    string why = !string.IsNullOrEmpty(message) ? message : status == 1 ? "Esta turma exige aprovação do gestor." : status == 10 ? "Você já está matriculado nesta turma." : "Não é possível se inscrever nesta turma.";
                    return Reply.Json(new { enrollID = 0, isError = true, errorMessage = why });
                }
                var e = c.S.CreateEnrollment(c.User, k, x);
                return Reply.Json(new { enrollID = e.Id, isError = false, errorMessage = "" });
            });
            d.Get("Course/CreateApprovalRequest", c =>
            {
                var (k, x) = c.S.ClassById(c.Int("classId") ?? 0);
                if (k == null || !x.NeedsApproval) return Reply.NotFound();
                var (status, message) = c.S.ClassAvailability(c.User, k, x);
                if (status != 1) return Reply.Str(string.IsNullOrEmpty(message) ? "Não é possível solicitar aprovação para esta turma." : message);
                if (!c.S.Approvals.Any(a => a.UserId == c.User.Id && a.ClassId == x.Id))
                    c.S.Approvals.Add(new ApprovalRequest { UserId = c.User.Id, ClassId = x.Id, Created = Store.Now });
                var manager = c.S.UserByLogin(c.User.Rec.ManagerLogin);
                return Reply.Str($"Sua solicitação de inscrição na turma <b>{x.Description}</b> foi enviada para aprovação de {manager?.Rec.Name ?? "seu gestor"}.");
            });
            d.Get("Course/TerminateCourse", c =>
            {
                var e = c.S.EnrollmentOf(c.User.Id, c.Int("enrollmentID") ?? 0);
                if (e == null) return Reply.NotFound();
                var k = c.S.Course(e.CourseId);
                if (!Store.IsActive(e)) return Reply.Json(new { success = false, message = "Esta matrícula não está em andamento." });
                if (!k.AllowTerminate) return Reply.Json(new { success = false, message = "Este curso não pode ser finalizado pelo aluno." });
                if (e.Progress < k.MinProgress) return Reply.Json(new { success = false, message = $"Conclua o conteúdo antes de finalizar: progresso {e.Progress:0}% de {k.MinProgress:0}%." });
                var pending = k.Assessments.Where(a => a.Required && AssessmentStatus(a, c.S.Attempts.Where(t => t.EnrollmentId == e.Id && t.AssessmentId == a.Id).ToList()) == 1).ToList();
                if (pending.Count > 0) return Reply.Json(new { success = false, message = "Avaliações obrigatórias pendentes: " + string.Join(", ", pending.Select(a => a.Description)) + "." });
                e.Profit = Profit(c.S, k, e);
                e.Status = e.Profit >= k.MinProfit ? "AP" : "RP";
                e.Finalized = Store.Now;
                return Reply.Json(new { success = true, message = $"Curso finalizado. Situação: {Store.StatusDescription(e.Status)}." });
            });
            d.Get("Course/CancelEnrollment", c =>
            {
                if (!c.Has("enrollmentID")) return Reply.List(c.S.Data.CancelReasons.Select(r => new { id = r.Id, description = r.Description }), dc: false);
                var e = c.S.EnrollmentOf(c.User.Id, c.Int("enrollmentID") ?? 0);
                if (e == null) return Reply.NotFound();
                if (!Store.IsActive(e)) return Reply.Json(new { success = false, message = "Somente matrículas em andamento podem ser canceladas." });
                var code = c.Int("cancelCode");
                if (code.HasValue && !c.S.Data.CancelReasons.Any(r => r.Id == code)) return Reply.Json(new { success = false, message = "Motivo de cancelamento inválido." });
                e.Status = "X"; e.Canceled = Store.Now; e.CancelCode = code;
                return Reply.Json(new { success = true, message = "Matrícula cancelada com sucesso." });
            });
            d.Get("Course/SavePresence", c =>
            {
                int classId = c.Int("classId") ?? 0, meetingId = c.Int("meetingId") ?? 0;
                var (k, x, m) = c.S.MeetingById(meetingId);
                if (m == null || x.Id != classId) return Reply.Dc(new { success = false, message = "Encontro não encontrado para esta turma." });
                if (!c.S.EnrollmentsOf(c.User.Id).Any(e => e.ClassId == classId && Store.IsActive(e)))
                    return Reply.Dc(new { success = false, message = "Você não está matriculado nesta turma." });
                if (c.S.Presences.Any(p => p.UserId == c.User.Id && p.MeetingId == meetingId))
                    return Reply.Dc(new { success = false, message = "Sua presença neste encontro já foi registrada." });
                c.S.Presences.Add(new Presence { UserId = c.User.Id, ClassId = classId, MeetingId = meetingId, When = Store.Now });
                var en = c.S.EnrollmentsOf(c.User.Id).First(e => e.ClassId == classId && Store.IsActive(e));
                int total = Math.Max(1, x.Meetings.Count), present = c.S.Presences.Count(p => p.UserId == c.User.Id && p.ClassId == classId);
                en.Progress = Math.Round(100.0 * present / total, 2);
                if (en.Status == "NS") { en.Status = "DO"; en.Start ??= Store.Now; }
                return Reply.Dc(new { success = true, message = $"Presença registrada em \"{m.Subject}\"." });
            });
            d.Get("Course/GetScormFile", c =>
            {
                var k = c.S.Course(c.Int("courseId") ?? 0);
                return k == null ? Reply.NotFound() : Reply.Bytes(Files.ScormZip(k), "application/zip");
            });
            d.Get("Course/UpdateScormOffline", c =>
            {
                var e = c.S.EnrollmentOf(c.User.Id, c.Int("EnrollmentID") ?? 0);
                var sco = c.Str("scoIdentifier") ?? "";
                if (e == null) return Reply.NotFound();
                var data = c.Str("jsonscormdata") ?? "";
                c.S.Scorm[$"{e.Id}|{sco}"] = new ScormState { Value = data, Date = Store.Now };
                if (Store.IsActive(e))
                {
                    if (e.Status == "NS") { e.Status = "DO"; e.Start ??= Store.Now; }
                    var v = data.ToLowerInvariant();
                    if (v.Contains("completed") || v.Contains("passed")) e.Progress = 100;
                    else if (v.Contains("incomplete")) e.Progress = Math.Max(e.Progress, 50);
                }
                return Reply.Bool(true);
            });
            d.Get("Course/GetScormState", c =>
            {
                var e = c.S.EnrollmentOf(c.User.Id, c.Int("EnrollmentID") ?? 0);
                var sco = c.Str("scoIdentifier") ?? "";
                if (e == null || !c.S.Scorm.TryGetValue($"{e.Id}|{sco}", out var st)) return Reply.NotFound();
                var inner = JsonSerializer.Serialize(new
                {
                    Key = $"state|{e.Id}|{sco}", Value = st.Value,
                    InformationDate = $"/Date({new DateTimeOffset(st.Date).ToUnixTimeMilliseconds()})/", Synced = true
                });
                return Reply.Str(inner);
            });
            d.Get("Course/IsCourseFileDownloadsVisible", c =>
            {
                var (k, _) = c.S.ClassById(c.Int("classId") ?? 0);
                return Reply.Bool(k != null && k.Files.Count > 0);
            });
            d.Get("Course/GetListCourseFileDownloads", c =>
            {
                int classId = c.Int("classId") ?? 0;
                var (k, _) = c.S.ClassById(classId);
                var e = c.S.EnrollmentOf(c.User.Id, c.Int("enrollmentId") ?? 0);
                if (k == null || e == null || e.CourseId != k.Id) return Reply.NotFound();
                return Reply.List(k.Files.Select(f => new
                {
                    Description = f.Description, FileName = f.FileName, FileSize = f.FileSize, ContentType = f.ContentType, UploadedDate = Store.F(c.S.D(f.Uploaded)),
                    DownloadURL = $"Web/Cds/Handlers/DownloadCourseFile.ashx?classId={classId}&file={Uri.EscapeDataString(f.FileName)}"
                }));
            });
            d.Get("Course/getCoverInfo", c =>
            {
                var k = c.S.Course(c.Int("courseID") ?? 0);
                if (k?.Cover == null) return Reply.NotFound();
                return Reply.Dc(new { Description = k.Cover.Description, Objectives = k.Cover.Objectives, Bibliografy = k.Cover.Bibliography, Program = k.Cover.Program, Audience = k.Cover.Audience });
            });
            d.Get("Course/GetListCourseCategories", c => Reply.List(c.S.Data.CourseCategories.Select(x => new { CategoryID = x.Id, CategoryName = x.Name })));
            d.Get("Course/GetListCourseSubCategories", c =>
            {
                var cat = c.S.Data.CourseCategories.FirstOrDefault(x => x.Id == (c.Int("categoryId") ?? 0));
                if (cat == null) return Reply.NotFound();
                return Reply.List(cat.SubCategories.Select(s => new { CategoryID = cat.Id, CategoryName = cat.Name, SubCategoryID = s.Id, SubCategoryName = s.Name }));
            });

            // ---- Assessment ----
            d.Get("Assessment/GetListAssessmentPending", c =>
            {
                var items = PendingAssessments(c, c.User).Where(p => Store.Matches(c.Str("textSearch"), p.course.ShortName, p.course.Description, p.a.Description, p.cls.Description)).ToList();
                int row = 0;
                var json = items.Select(p => new
                {
                    rowNum = ++row, courseID = p.course.Id, courseShortName = p.course.ShortName, assessmentID = p.a.Id, assessmentEfficacyID = 0,
                    classID = p.cls.Id, classDescription = p.cls.Description, enrollmentID = p.e.Id, enrollmentGuid = p.e.Guid, userID = c.User.Id, userName = c.User.Rec.Name,
                    courseType = p.course.Type, assessmentType = p.a.Type, expirationDate = Store.F(p.e.Expire), courseIconUrl = p.course.Icon ?? "",
                    testContainerUrl = p.a.Type == "R" ? "" : TestUrl(p.a, p.e)
                });
                return Reply.List(c.Page(json, "pageIndex", "pageCount"), dc: false);
            });
            d.Get("Assessment/GetCountAssessmentPending", c => Reply.Int(PendingAssessments(c, c.User).Count()));

            // ---- Meeting (alerts) ----
            d.Get("Meeting/GetStudentFutureMeetings", c => Reply.List(StudentMeetings(c, c.Int("DaysAhead") ?? 30).Select(m => MeetingJson(c, m))));
            d.Get("Meeting/GetInstructorFutureMeetings", c => Reply.List(InstructorMeetings(c, c.Int("DaysAhead") ?? 30).Select(m => MeetingJson(c, m))));
            d.Get("Meeting/GetFutureMeetingsCount", c =>
            {
                var l = new List<object> { new { LoadableModuleId = 1, VisibleOnSystemModule = "StudentAlerts", DaysAhead = 30, Order = 1, Quantity = StudentMeetings(c, 30).Count() } };
                if (c.S.Data.Courses.Any(k => k.Classes.Any(x => x.Instructors.Contains(c.User.Rec.Login, StringComparer.OrdinalIgnoreCase))))
                    l.Add(new { LoadableModuleId = 2, VisibleOnSystemModule = "InstructorAlerts", DaysAhead = 30, Order = 2, Quantity = InstructorMeetings(c, 30).Count() });
                return Reply.Dc(l);
            });
        }

        // ---------- courses ----------
        static int TypeOrder(string t) => t switch { "WEB" => 1, "VID" => 2, "ASS" => 3, "PRE" => 4, "PRC" => 5, _ => 9 };
        public static string TypeDescription(string t) => t switch
        {
            "WEB" => "Web", "VID" => "Vídeo", "ASS" => "Avaliação", "PRE" => "Presencial", "PRC" => "Presencial on-line", _ => t
        };

        static Reply ListAllEnrollments(Ctx c)
        {
            var u = c.User;
            int? courseId = c.Int("courseId") > 0 ? c.Int("courseId") : null, enrollmentId = c.Int("enrollmentId") > 0 ? c.Int("enrollmentId") : null;
            string type = c.Str("courseType"), status = c.Str("statusType"), tag = c.Str("paramTag");
            int cat = c.Int("categoryId") ?? 0, sub = c.Int("subCategoryId") ?? 0;
            bool withoutCatalog = c.Bool("withoutCatalog") ?? false;
            var list = new List<object>();
            foreach (var k in c.S.Data.Courses.OrderBy(k => TypeOrder(k.Type)).ThenBy(k => k.Description, Store.TextOrder))
            {
                if (courseId.HasValue && k.Id != courseId) continue;
                if (!string.IsNullOrEmpty(type) && !string.Equals(type, k.Type, StringComparison.OrdinalIgnoreCase) && type != TypeDescription(k.Type)) continue;
                if (!string.IsNullOrEmpty(tag) && !k.Tags.Contains(tag, StringComparer.OrdinalIgnoreCase)) continue;
                var (kc, ks) = c.S.SubCategory(k.SubCategoryId);
                if (cat > 0 && kc?.Id != cat) continue;
                if (sub > 0 && ks?.Id != sub) continue;
                if (!Store.Matches(c.Str("textSearch"), k.Description, k.ShortName, TypeDescription(k.Type), ks?.Name)) continue;
                var rows = Rows(c.S, u, k, enrollmentId);
                if (rows == null) continue;
                if (withoutCatalog && rows.Count == 0) continue;
                if (!string.IsNullOrEmpty(status))
                {
                    var last = rows.LastOrDefault();
                    bool ok = status switch
                    {
                        "Available" => last == null,
                        "WaitingApproval" => last is ApprovalRequest,
                        _ => last is Enrollment le && le.Status == status
                    };
                    if (!ok) continue;
                }
                list.Add(CourseJson(c, u, k, rows));
            }
            return Reply.List(c.Page(list, "pageIndex", "pageCount"), dc: false);
        }

        /// <summary>The user's enrollments in a course (oldest first) and, last, pending approval requests; null when enrollmentId is given and not in this course.</summary>
        static List<object> Rows(Store s, UserState u, CourseRec k, int? enrollmentId)
        {
            var mine = s.EnrollmentsOf(u.Id).Where(e => e.CourseId == k.Id).OrderBy(e => e.Created).ThenBy(e => e.Id).ToList();
            if (enrollmentId.HasValue)
            {
                var one = mine.Where(e => e.Id == enrollmentId).Cast<object>().ToList();
                return one.Count == 0 ? null : one;
            }
            var rows = mine.Cast<object>().ToList();
            if (!mine.Any(Store.IsActive))
                rows.AddRange(s.Approvals.Where(a => a.UserId == u.Id && k.Classes.Any(x => x.Id == a.ClassId)).OrderBy(a => a.Created));
            return rows;
        }

        static object CourseJson(Ctx c, UserState u, CourseRec k, int? enrollmentId)
        {
            var rows = Rows(c.S, u, k, enrollmentId);
            return rows == null ? null : CourseJson(c, u, k, rows);
        }

        static object CourseJson(Ctx c, UserState u, CourseRec k, List<object> rows)
        {
            var (_, sub) = c.S.SubCategory(k.SubCategoryId);
            return new
            {
                courseID = k.Id, description = k.Description, courseShortName = k.ShortName, courseType = k.Type, courseTypeDescription = TypeDescription(k.Type),
                orderCourseType = TypeOrder(k.Type), subCategoryID = k.SubCategoryId, subCategoryDescription = sub?.Name ?? "",
                courseIconUrl = k.Icon ?? "", courseBannerUrl = k.Banner ?? "", CanDownload = k.CanDownload, PublishedBaseDir = k.PublishedBaseDir ?? "",
                execute = rows.OfType<Enrollment>().Any(Store.IsActive),
                listEnrollClass = rows.Select(r => r is Enrollment e ? EnrollClassJson(c, u, k, e) : WaitingJson(c, k, (ApprovalRequest)r)).ToList()
            };
        }

        static object WaitingJson(Ctx c, CourseRec k, ApprovalRequest a)
        {
            var x = k.Classes.First(y => y.Id == a.ClassId);
            return new
            {
                classID = x.Id, classDescription = x.Description, courseAvaliabilityStatus = 1, notEnrollMessage = "Aguardando aprovação do gestor.",
                enrollmentID = 0, enrollmentStatusCode = "", enrollmentStatusDescription = "Aguardando aprovação", enrollmentStatusPriority = 3,
                progressPercent = 0, profitPercent = 0, minProgressPercent = k.MinProgress, minProfitPercent = k.MinProfit,
                createDate = Store.F(a.Created), canCourseStart = false, canCancel = false, canCourseTerminate = false, courseTerminatePendingsToVerbose = "",
                waitingApproval = true, canVisiblePosTest = false, canRealizePosTest = false, hasCertificate = false, certificateContentURL = "", certificateDownloadURL = ""
            };
        }

        public static object EnrollClassJson(Ctx c, UserState u, CourseRec k, Enrollment e)
        {
            var x = k.Classes.First(y => y.Id == e.ClassId);
            bool active = Store.IsActive(e), cert = e.Status == "AP" && k.Certificate;
            var pending = k.Assessments.Where(a => a.Required && AssessmentStatus(a, c.S.Attempts.Where(t => t.EnrollmentId == e.Id && t.AssessmentId == a.Id).ToList()) != 3).ToList();
            return new
            {
                classID = x.Id, classDescription = x.Description, courseAvaliabilityStatus = c.S.ClassAvailability(u, k, x).status, notEnrollMessage = "",
                enrollmentID = e.Id, enrollmentStatusCode = e.Status, enrollmentStatusDescription = Store.StatusDescription(e.Status), enrollmentStatusPriority = Store.StatusPriority(e.Status),
                progressPercent = e.Progress, profitPercent = e.Profit, minProgressPercent = k.MinProgress, minProfitPercent = k.MinProfit,
                createDate = Store.F(e.Created), startDate = Store.F(e.Start), expireDate = Store.F(e.Expire), finalizationDate = Store.F(e.Finalized), cancelDate = Store.F(e.Canceled),
                canCourseStart = false, canCancel = active,
                canCourseTerminate = active && k.AllowTerminate && e.Progress >= k.MinProgress,
                courseTerminatePendingsToVerbose = active && k.AllowTerminate && e.Progress >= k.MinProgress && pending.Count > 0
                    ? "Avaliações obrigatórias pendentes: " + string.Join(", ", pending.Select(a => a.Description)) : "",
                waitingApproval = false,
                canVisiblePosTest = k.Assessments.Any(a => a.Type == "C"), canRealizePosTest = active && k.Assessments.Any(a => a.Type == "C"),
                hasCertificate = cert,
                // The app opens the view as an outside page, without its ticket: the link carries the caller's.
                certificateContentURL = cert ? $"Web/Lms/Certificate/CertificateView.aspx?enrollmentID={e.Id}&Token={c.Ticket?.Value}" : "",
                certificateDownloadURL = cert ? $"Web/Lms/Certificate/CertificateDownload.ashx?enrollmentID={e.Id}" : ""
            };
        }

        static object ClassJson(Ctx c, UserState u, CourseRec k, ClassRec x)
        {
            var (status, message) = c.S.ClassAvailability(u, k, x);
            var e = c.S.EnrollmentsOf(u.Id).Where(y => y.ClassId == x.Id).OrderBy(y => y.Created).ThenBy(y => y.Id).LastOrDefault();
            return new
            {
                classID = x.Id, externalCode = x.ExternalCode ?? "", description = x.Description, fullDescription = x.FullDescription ?? "", daysToComplete = x.DaysToComplete,
                courseStartDate = Store.F(c.S.D(x.Start)), courseEndDate = Store.F(c.S.D(x.End)), courseAvaliabilityStatus = status, notEnrollMessage = message,
                enrollmentID = e?.Id ?? 0, enrollmentStatusCode = e?.Status ?? "", enrollmentStatusDescription = e == null ? "" : Store.StatusDescription(e.Status),
                progressPercent = e?.Progress ?? 0, canCourseStart = e != null && e.Status == "AP" ? "Ok" : "",
                address = x.Address == null ? null : AddressJson(x.Address)
            };
        }

        static object AddressJson(AddressRec a) => new
        {
            locale = a.Locale ?? "", address1 = a.Address1 ?? "", address2 = a.Address2 ?? "", address3 = a.Address3 ?? "", city = a.City ?? "", state = a.State ?? "",
            zipCode = a.ZipCode ?? "", notes = a.Notes ?? "", timeZone = a.TimeZone ?? "", errorMessage = ""
        };

        // ---------- assessments ----------
        /// <summary>TypeEnrollmentAssessmentStatus: 1 to do, 3 approved, 4 not approved (tries exhausted).</summary>
        public static int AssessmentStatus(AssessmentRec a, List<Attempt> tries)
        {
            if (tries.Any(t => t.Score >= a.PassingScore)) return 3;
            if (tries.Count >= a.MaxTry && tries.Count > 0) return 4;
            return 1;
        }
        static string AssessmentStatusName(int s) => s switch { 1 => "A realizar", 2 => "Aguardando correção", 3 => "Aprovado", 4 => "Reprovado", _ => "" };
        public static string TestUrl(AssessmentRec a, Enrollment e) => $"Web/Lms/Assessment/TestContainer.aspx?assessmentID={Uri.EscapeDataString(a.Id)}&enrollmentID={e.Id}";

        /// <summary>Assessments still to take in the user's active enrollments.</summary>
        public static IEnumerable<(Enrollment e, CourseRec course, ClassRec cls, AssessmentRec a)> PendingAssessments(Ctx c, UserState u)
        {
            foreach (var e in c.S.EnrollmentsOf(u.Id).Where(Store.IsActive).OrderBy(e => e.Expire ?? DateTime.MaxValue))
            {
                var (k, x) = c.S.ClassById(e.ClassId);
                foreach (var a in k.Assessments)
                {
                    var tries = c.S.Attempts.Where(t => t.EnrollmentId == e.Id && t.AssessmentId == a.Id).ToList();
                    if (AssessmentStatus(a, tries) == 1) yield return (e, k, x, a);
                }
            }
        }

        /// <summary>Enrollment result: the best score of the required graded assessments, or the stored value when there are none.</summary>
        public static double Profit(Store s, CourseRec k, Enrollment e)
        {
            var graded = k.Assessments.Where(a => a.Required && a.Type != "R").ToList();
            if (graded.Count == 0) return e.Profit;
            return graded.Min(a => s.Attempts.Where(t => t.EnrollmentId == e.Id && t.AssessmentId == a.Id).Select(t => t.Score).DefaultIfEmpty(0).Max());
        }

        // ---------- meetings ----------
        record MeetingRow(CourseRec Course, ClassRec Class, MeetingRec Meeting, DateTime Start);

        static IEnumerable<MeetingRow> Future(Ctx c, IEnumerable<(CourseRec, ClassRec)> classes, int days)
        {
            var now = DateTime.Now; var until = now.AddDays(days);
            return classes.SelectMany(p => p.Item2.Meetings.Select(m => new MeetingRow(p.Item1, p.Item2, m, c.S.D(m.Start) ?? DateTime.MinValue)))
                .Where(r => r.Start >= now && r.Start <= until).OrderBy(r => r.Start);
        }
        static IEnumerable<MeetingRow> StudentMeetings(Ctx c, int days) =>
            Future(c, c.S.EnrollmentsOf(c.User.Id).Where(Store.IsActive).Select(e => c.S.ClassById(e.ClassId)).Distinct(), days);
        static IEnumerable<MeetingRow> InstructorMeetings(Ctx c, int days) =>
            Future(c, c.S.Data.Courses.SelectMany(k => k.Classes.Where(x => x.Instructors.Contains(c.User.Rec.Login, StringComparer.OrdinalIgnoreCase)).Select(x => (k, x))), days);

        static object MeetingJson(Ctx c, MeetingRow r) => new
        {
            ID = r.Meeting.Id, EventDate = r.Start.ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture), Subject = r.Meeting.Subject, Course = r.Course.ShortName,
            ToolTip = $"{r.Class.Description} - {(r.Meeting.Address ?? r.Class.Address)?.Locale}", ImageUrl = $"{c.Base}/{r.Course.Icon}",
            Message = $"Local: {(r.Meeting.Address ?? r.Class.Address)?.Locale ?? "a definir"}",
            Url = $"{c.Base}/Web/Lms/Meeting/MeetingDetail.aspx?meetingID={r.Meeting.Id}"
        };
    }
}
