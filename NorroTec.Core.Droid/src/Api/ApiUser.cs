/*
 * Covers account calls: creating a user, resetting and changing a password, login pendencies, the
 * profile summary, agreement display and acceptance, and access period checks. Replies are read in
 * one of three ways: an exact text comparison with "true", JSON parsing of selected keys, or
 * deserialization into a model. The password methods switch offlineAccess off and leave it off for
 * later calls on the same instance.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Model;
using System.Collections.Generic;
using System.Json;
using System.Linq;
using System.Reflection;

namespace NorroTec.Core.Api
{
    public class ApiUser : CallServer
    {
        public ApiUser(Server server)
        {
            controller = "User";
            this.server = server;
            offlineAccess = true;
        }

        public bool CreateUser(UserMobile user)
        {
            // Every public instance property of the user becomes a parameter named after that
            // property; null values are sent as empty strings and all others through ToString.
            var parameters = user.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).ToDictionary(prop => prop.Name, 
                                                                        prop => prop.GetValue(user, null) == null ? string.Empty : prop.GetValue(user, null).ToString());
            // No ticket is passed here.
            var response = Execute("CreateUser", parameters, null, false, true);

            // Only the exact reply "true" counts as success; "True", a quoted "\"true\"" or
            // surrounding spaces all return false.
            if (string.IsNullOrEmpty(response) || response != "true")
                return false;

            return true;
        }

        public bool UserLostPassword(string login)
        {
            offlineAccess = false;
            var parameters = new Dictionary<string, string>();
            parameters.Add("login", login);

            // Called without a ticket; success requires the exact reply "true", as in CreateUser.
            var response = Execute("LostPassword", parameters);

            if (string.IsNullOrEmpty(response) || response != "true")
                return false;

            return true;
        }

        public Result LostPasswordWithMessage(string login)
        {
            offlineAccess = false;
            var parameters = new Dictionary<string, string>();
            parameters.Add("login", login);

            var response = Execute("LostPasswordWithMessage", parameters);

            // Only a reply that is the bare JSON literal null returns null; fields holding null
            // are deserialized normally.
            if (string.IsNullOrEmpty(response) || response.Trim() == "null")
                return null;

            return JSONSerializer<Result>.DeSerialize(response);
        }

        public bool UserChangePassword(string lastPassword, string newPassword, string ticket)
        {
            offlineAccess = false;
            var parameters = new Dictionary<string, string>();
            parameters.Add("lastPassword", lastPassword);
            parameters.Add("newPassword", newPassword);

            var response = Execute("ChangePassword", parameters, ticket);

            if (string.IsNullOrEmpty(response) || response != "true")
                return false;

            return true;
        }

        public List<NorroTec.Core.Enum.TypeLoginPends> CheckPendencies(string ticket)
        {
            var response = Execute("checkLoginPendencies", null, ticket);
            var assessment = new List<NorroTec.Core.Enum.TypeLoginPends>();

            // Brackets are stripped and the rest is split on commas, so "[1,3]" yields two
            // entries, each parsed by Enum.Parse, which accepts member names or numbers; "[]"
            // yields an empty list.
            response = string.IsNullOrEmpty(response) ? "" : response.Replace("[", "").Replace("]", "");
            if (!string.IsNullOrEmpty(response))
            {
                var validations = response.Split(',');
                foreach (var validation in validations)
                    assessment.Add((Enum.TypeLoginPends)System.Enum.Parse(typeof(Enum.TypeLoginPends), validation.ToString()));
            }
            else
                assessment = new List<Enum.TypeLoginPends>();

            return assessment;
        }

        public UserMobile GetUserMobile(string ticket)
        {
            var result = Execute("GetUserMobile", null, ticket);
            if (!string.IsNullOrEmpty(result))
            {
                var data = JsonValue.Parse(result);
                // A missing name or avatar falls back to an empty string; the two counts use
                // ValJson's own default.
                return new UserMobile()
                {
                    Name = Utility.ValJson<string>(data, "name", string.Empty),
                    AvatarUrl = Utility.ValJson<string>(data, "avatarUrl", string.Empty),
                    NotificationQuantity = Utility.ValJson<int>(data, "notificationQuantity"),
                    AssessmentPending = Utility.ValJson<int>(data, "assessmentPending")
                };
            }
            return null;
        }

        public Agreements AgreementsUserMobileShow(string ticket)
        {
            var result = Execute("AgreementsUserMobileShow", null, ticket);
            if (!string.IsNullOrEmpty(result))
            {
                // Returns null on an empty reply; otherwise it reads agreementsShow and url, with
                // url defaulting to empty.
                var data = JsonValue.Parse(result);
                return new Agreements()
                {
                    AgreementsShow = Utility.ValJson<bool>(data, "agreementsShow"),
                    URL = Utility.ValJson<string>(data, "url", string.Empty)
                };
            }
            return null;
        }

        public bool AgreementsUserMobileAccepts(string ticket)
        {
            // Starts as true, so an empty reply counts as accepted, while a non-empty reply that
            // ValBool can't read counts as not accepted.
            var accept = true;
            var result = Execute("AgreementsUserMobileAccepts", null, ticket);

            if (!string.IsNullOrEmpty(result))
                accept = NorroTec.Core.Base.Utility.ValBool(JsonValue.Parse(result).ToString(), false);

            return accept;
        }

        public void AgreementsUserMobileSave(string ticket, bool accept)
        {
            var parameters = new Dictionary<string, string>();
            // Sent as "True" or "False"; the reply is ignored.
            parameters.Add("accept", accept.ToString());

            Execute("AgreementsUserMobileSave", parameters, ticket);
        }

        public AccessPeriod CheckAccessRestrictionPeriod(string ticket)
        {
            var result = Execute("CheckAccessRestrictionPeriod", null, ticket);
            // An empty reply gives null; any other text, including "null", goes to the
            // deserializer.
            if (!string.IsNullOrEmpty(result))
                return JSONSerializer<AccessPeriod>.DeSerialize(result);
            else
                return null;
        }
    }
}
