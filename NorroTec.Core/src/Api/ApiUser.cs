/*
 * Client for the server's User controller: its methods build string parameters, call the inherited
 * Execute, and map the reply to a model, a flag or nothing. The constructor turns offlineAccess
 * on, and only the three password methods set it, always to false. The other methods do not set
 * it, so they run with whatever value the last call left. Requests that need no session, such as
 * CreateUser and the password-recovery calls, pass a null ticket. Some methods test only for an
 * empty reply, while others also treat the literal "null" as empty.
 */
using System;
using System.Collections.Generic;
using NorroTec.Core.Base;

using System.Json;
using System.Linq;
using NorroTec.Core.Model;
using NorroTec.Core.Enum;

namespace NorroTec.Core.Api
{
	public class ApiUser : CallServer
	{
		#region Construtor

		public ApiUser(Server server) : base()
		{
			controller = "User";
			this.server = server;
			this.offlineAccess = true;
		}

		#endregion

		#region Method Service

		public UserData GetUserData(string ticket)
		{
			string res = Execute("GetUserData", null, ticket, false);

			if (!string.IsNullOrEmpty(res) && res != "null")
				return JSONSerializer<UserData>.DeSerialize(res);

			return null;
		}

        public bool CreateUser(UserMobile user)
        {

            // Every public property of the runtime type becomes a parameter named after it, with
            // nulls turned into empty strings and other values into their ToString text, and the
            // request is posted.
            var param = user.GetType().GetProperties().ToDictionary(prop => prop.Name, prop => prop.GetValue(user,null) == null ? string.Empty : prop.GetValue(user, null).ToString());

            var reuslt = Execute("CreateUser", param, null, false, isPost: true);

            // Success means the reply is exactly "true"; any other text, including "True", gives
            // false.
            if (string.IsNullOrEmpty(reuslt) || reuslt != "true")
                return false;
            else
                return true;
        }

		public bool UserLostPassword(string login)
		{
			offlineAccess = false;

			var param = new Dictionary<string, string>();
			param.Add("login", login);

			var res = Execute("LostPassword", param, null, false);
			if (string.IsNullOrEmpty(res) || res != "true")
				return false;
			else
				return true;
		}

		public Result LostPasswordWithMessage(string login)
		{
			offlineAccess = false;

			var param = new Dictionary<string, string>();

			param.Add("login", login);

			var res = Execute("LostPasswordWithMessage", param, null, false);

			// Only an empty reply or the literal "null" counts as no result.
			if (string.IsNullOrEmpty(res) || res == "null")
				return null;
			else
				return JSONSerializer<Result>.DeSerialize(res);
		}

		public bool UserChangePassword(string lastPassword, string newPassword, string ticket)
		{
			offlineAccess = false;

			var param = new Dictionary<string, string>();
			param.Add("lastPassword", lastPassword);
			param.Add("newPassword", newPassword);

			var res = Execute("ChangePassword", param, ticket, false);
			if (string.IsNullOrEmpty(res) || res != "true")
				return false;
			else
				return true;
		}
		public List<TypeLoginPends> CheckPendencies(string ticket)
        {
            var result = Execute("checkLoginPendencies", null, ticket);
			List<TypeLoginPends> list = new List<TypeLoginPends>();

			// Brackets are stripped and the rest split on commas. Enum.Parse accepts the numeric
			// text of each piece, so "[0,2]" gives ChangePassword and SYSAgreement, and "[]" gives
			// an empty list.
			result = string.IsNullOrEmpty(result) ? "" : result.Replace("[", "").Replace("]", "");
			if (!string.IsNullOrEmpty(result))
            {
                foreach (var item in result.Split(','))
                {
                    list.Add((TypeLoginPends)System.Enum.Parse(typeof(TypeLoginPends), item.ToString()));
                }
            }
            else
			{
				list = new List<TypeLoginPends>();
			}

            return list;
        }

        public UserMobile GetUserMobile(string ticket)
        {
			var result = Execute("GetUserMobile", null, ticket);
			// Only an empty reply returns null; otherwise each field is read with Utility.ValJson,
			// given an empty string or 0 as its default.
			if (!string.IsNullOrEmpty(result))
			{
				var jsonBody = JsonValue.Parse(result);
				return new UserMobile()
				{
					Name = Utility.ValJson<string>(jsonBody, "name", string.Empty),
					AvatarUrl = Utility.ValJson<string>(jsonBody, "avatarUrl", string.Empty),
					NotificationQuantity = Utility.ValJson<int>(jsonBody, "notificationQuantity", 0),
					AssessmentPending = Utility.ValJson<int>(jsonBody, "assessmentPending", 0)
				};
			}

			return null;
		}

		public Agreements AgreementsUserMobileShow(string ticket)
		{
			var result = Execute("AgreementsUserMobileShow", null, ticket);
			if (!string.IsNullOrEmpty(result))
			{
				var jsonBody = JsonValue.Parse(result);
				return new Agreements()
				{
					AgreementsShow = Utility.ValJson<bool>(jsonBody, "agreementsShow", false),
					URL = Utility.ValJson<string>(jsonBody, "url", string.Empty)
				};
			}
			return null;
		}

		public bool AgreementsUserMobileAccepts(string ticket)
		{
			var result = Execute("AgreementsUserMobileAccepts", null, ticket);
			// An empty reply counts as accepted and returns true; any other reply is parsed as
			// JSON and its text passed to Utility.ValBool.
			return (string.IsNullOrEmpty(result) || Utility.ValBool(JsonValue.Parse(result).ToString()));
		}

		public void AgreementsUserMobileSave(string ticket, bool accept)
		{
			var param = new Dictionary<string, string>();
			// bool.ToString sends "True" or "False", and the reply to the save is ignored.
			param.Add("accept", accept.ToString());

			Execute("AgreementsUserMobileSave", param, ticket);
		}

		public AccessPeriod CheckAccessRestrictionPeriod(string ticket)
		{
			var result = Execute("CheckAccessRestrictionPeriod", null, ticket);

			if (!string.IsNullOrEmpty(result))
				return JSONSerializer<AccessPeriod>.DeSerialize(result);
			else
				return null;
		}
		#endregion
	}
}
