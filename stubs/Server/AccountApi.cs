// Stand-in for the learning-management server: Pin, Authentication, SysInfo, CustomizationApp, User, Mobile, PushNotification and NotificationCloudMessaging controllers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace StandInServer
{
    public static class AccountApi
    {
        public static void Register(Dispatcher d)
        {
            // ---- Pin (server discovery, no ticket) ----
            d.Get("Pin/GetPin", c =>
            {
                var code = (c.Str("code") ?? "").Trim();
                var s = c.S.Data.Servers.FirstOrDefault(x => string.Equals(x.Pin, code, StringComparison.OrdinalIgnoreCase));
                if (s == null) return Reply.NotFound();
                return Reply.Json(new { id = s.Id, pin = s.Pin, http = s.Http, https = s.Https, instance = s.Instance ?? "" });
            }, anonymous: true);

            // ---- Authentication (no ticket header) ----
            d.Get("Authentication/GetAuthLoginTicket", c =>
            {
                var u = c.S.UserByLogin(c.Str("user"));
                if (u == null || u.Password != (c.Str("password") ?? "")) return Reply.NotFound();
                return Reply.Str(c.S.IssueTicket(u));
            }, anonymous: true);
            d.Get("Authentication/ValidateTicket", c => Reply.Bool(c.S.ValidTicket(c.Str("ticket")) != null), anonymous: true);
            d.Get("Authentication/RenewTicket", c =>
            {
                var t = c.S.ValidTicket(c.Str("ticket"));
                if (t == null) return Reply.NotFound();
                return Reply.Str(c.S.IssueTicket(c.S.Users[t.UserId]));
            }, anonymous: true);

            // ---- SysInfo / CustomizationApp ----
            d.Get("SysInfo/GetSysInfoData", c =>
            {
                // An instance may run an older portal version (its "version" in data.json).
                var old = c.S.Data.Servers.FirstOrDefault(x => x.Version != null && string.Equals(x.Instance, c.Instance, StringComparison.OrdinalIgnoreCase));
                if (old == null) return Reply.Text(c.S.Data.SysInfo.ToJsonString());
                var info = c.S.Data.SysInfo.DeepClone().AsObject();
                info["version"] = old.Version;
                info["versionNumeric"] = int.Parse(old.Version.Replace(".", ""));
                return Reply.Text(info.ToJsonString());
            }, anonymous: true);
            d.Get("SysInfo/GetParam", c =>
            {
                var key = c.Str("key") ?? "";
                var hit = c.S.Data.Params.FirstOrDefault(p => string.Equals(p.Key, key, StringComparison.OrdinalIgnoreCase));
                return hit.Key == null ? Reply.NotFound() : Reply.Str(hit.Value);
            }, anonymous: true);
            d.Get("CustomizationApp/GetCustomization", c => Reply.Text(c.S.Data.Customization.ToJsonString()), anonymous: true);

            // ---- User ----
            d.Get("User/GetUserData", c =>
            {
                var u = c.User;
                var manager = c.S.UserByLogin(u.Rec.ManagerLogin);
                return Reply.Dc(new { UserId = u.Id, UserName = u.Rec.Name, AvatarUrl = AvatarUrl(c, u), OccupationDescription = u.Rec.Occupation, UserNameManager = manager?.Rec.Name });
            });
            d.Post("User/CreateUser", CreateUser, anonymous: true);
            d.Get("User/LostPassword", c =>
            {
                var u = c.S.UserByLogin(c.Str("login"));
                if (u == null) return Reply.Bool(false);
                u.LostPasswordRequests.Add(Store.Now);
                return Reply.Bool(true);
            }, anonymous: true);
            d.Get("User/LostPasswordWithMessage", c =>
            {
                var u = c.S.UserByLogin(c.Str("login"));
                if (u == null) return Reply.Dc(new { success = false, message = "Usuário não encontrado. Verifique o login informado." });
                u.LostPasswordRequests.Add(Store.Now);
                return Reply.Dc(new { success = true, message = $"Enviamos as instruções para redefinir a senha ao e-mail {MaskEmail(u.Rec.Email)}." });
            }, anonymous: true);
            d.Get("User/ChangePassword", c =>
            {
                var u = c.User; var last = c.Str("lastPassword") ?? ""; var next = c.Str("newPassword") ?? "";
                if (last != u.Password || next.Length < 6 || next == last) return Reply.Bool(false);
                u.Password = next;
                u.MustChangePassword = false;
                return Reply.Bool(true);
            });
            d.Get("User/checkLoginPendencies", c =>
            {
                var l = new List<int>();
                if (c.User.MustChangePassword) l.Add(0);
                if (c.User.AgreementPending) l.Add(2);
                return Reply.Text("[" + string.Join(",", l) + "]");
            });
            d.Get("User/GetUserMobile", c => Reply.Json(new
            {
                name = c.User.Rec.Name,
                avatarUrl = AvatarUrl(c, c.User),
                notificationQuantity = LibraryApi.NotificationsOf(c.S, c.User).Count(n => !c.User.ClickedNotifications.Contains(n.Id)),
                assessmentPending = CourseApi.PendingAssessments(c, c.User).Count()
            }));
            d.Get("User/AgreementsUserMobileShow", c => Reply.Json(new
            {
                agreementsShow = c.User.AgreementPending,
                url = c.User.AgreementPending ? c.Base + "/Web/Portal/Main/AgreementsMobile.aspx" : ""
            }));
            d.Get("User/AgreementsUserMobileAccepts", c => Reply.Bool(!c.User.AgreementPending));
            d.Get("User/AgreementsUserMobileSave", c =>
            {
                var accept = c.Bool("accept");
                if (accept == null) return Reply.BadRequest("accept=True|False");
                c.User.AgreementAccepted = accept;
                if (accept.Value) c.User.AgreementPending = false;
                return Reply.Bool(true);
            });
            d.Get("User/CheckAccessRestrictionPeriod", c =>
            {
                var u = c.User; var now = DateTime.Now;
                bool valid = (!u.AccessStart.HasValue || u.AccessStart <= now) && (!u.AccessEnd.HasValue || u.AccessEnd >= now);
                string content = valid ? "" : (u.AccessContent ?? "<p>Fora do período de acesso.</p>") +
                    $"<p>Período de acesso: {u.AccessStart:dd/MM/yyyy} a {u.AccessEnd:dd/MM/yyyy}.</p>";
                return Reply.Dc(new { IsValid = valid, Content = content });
            });

            // ---- Mobile (usage tracking) ----
            d.Post("Mobile/SaveMobileUserAccess", c =>
            {
                int? tracking = int.TryParse(c.BodyStr("TrackingId") ?? c.BodyStr("trackingId"), out var t) ? t : null;
                if (tracking == null) tracking = c.S.NextTrackingId++;
                c.S.Accesses.Add(new { user = c.User.Id, tracking, functionality = c.BodyStr("Functionality") ?? c.BodyStr("functionalityName"), latitude = c.BodyStr("Latitude"), longitude = c.BodyStr("Longitude"), when = Store.Now });
                return Reply.Str(tracking.Value.ToString());
            });

            // ---- PushNotification ----
            d.Get("PushNotification/GetPushNotificationAppId", c => Reply.Str(c.S.Data.PushAppId));
            d.Get("PushNotification/RegisterPushNotificationToken", c =>
            {
                var token = c.Str("pushNotificationToken");
                if (string.IsNullOrEmpty(token)) return Reply.BadRequest("pushNotificationToken");
                if (c.Bool("isActive") == false) c.User.PushTokens.Remove(token); else c.User.PushTokens.Add(token);
                return Reply.Bool(true);
            });
            d.Get("PushNotification/UnregisterPushNotificationToken", c =>
            {
                var token = c.Str("pushNotificationToken");
                if (string.IsNullOrEmpty(token)) c.User.PushTokens.Clear(); else c.User.PushTokens.Remove(token);
                return Reply.Bool(true);
            });

            // ---- NotificationCloudMessaging (JSON POST, ValberioToken) ----
            d.Post("NotificationCloudMessaging/Register", c =>
            {
                var token = c.BodyStr("token");
                if (string.IsNullOrEmpty(token)) return Reply.Bool(false);
                c.User.PushTokens.Add(token);
                return Reply.Bool(true);
            });
            d.Post("NotificationCloudMessaging/Unregister", c => Reply.Bool(c.User.PushTokens.Remove(c.BodyStr("token") ?? "")));
        }

        public static string AvatarUrl(Ctx c, UserState u) => $"{c.Base}/Web/Portal/Images/Avatar/{Uri.EscapeDataString(u.Rec.Login)}.png";

        static string MaskEmail(string e)
        {
            if (string.IsNullOrEmpty(e) || !e.Contains('@')) return "cadastrado";
            var at = e.IndexOf('@');
            return e[0] + new string('*', Math.Max(1, at - 1)) + e[at..];
        }

        /// <summary>Form POST of every UserMobile property; the reply must be the literal true.</summary>
        static Reply CreateUser(Ctx c)
        {
            string login = c.Str("UserName")?.Trim(), password = c.Str("Password") ?? "", name = c.Str("Name")?.Trim(), email = c.Str("Email")?.Trim();
            if (string.IsNullOrEmpty(login) || string.IsNullOrEmpty(name) || string.IsNullOrEmpty(email) || password.Length < 6) return Reply.Bool(false);
            if (c.S.UserByLogin(login) != null) return Reply.Bool(false);
            var rec = new UserRec
            {
                Id = c.S.NextUserId++, Login = login, Password = password, Name = name, Email = email, Cpf = c.Str("Cpf"),
                BirthDate = c.Str("BirthDate"), Domain = "Autocadastro", Region = c.Str("State"), TrackAccess = true
            };
            c.S.Data.Users.Add(rec);
            c.S.AddUser(rec);
            return Reply.Bool(true);
        }
    }
}
