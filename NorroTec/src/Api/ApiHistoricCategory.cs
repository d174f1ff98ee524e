/*
 * Queries the "HistoricCategory" controller about the user's rights to the historic category
 * features and fetches user and certificate details. Each yes/no check runs one action, parses the
 * reply as JSON and passes its text to Utility.ValBool with false as the default. An empty reply
 * therefore means false. The detail methods deserialize the reply with JSONSerializer and return
 * null for an empty reply or the literal text "null".
 */
using NorroTec.Core.Base;
using NorroTec.Core.Model;
using System.Collections.Generic;
using System.Json;
using NorroTec.Core.Enum;
using NorroTec.Model;

namespace NorroTec.Api
{
	public class ApiHistoricCategory : CallServer
	{
		/// <summary>
		/// The controller and server are both set here, before any Execute call runs.
		/// </summary>
		public ApiHistoricCategory(Server server)
		{
			this.controller = "HistoricCategory";
			this.server = server;
		}

		public bool HasTaskHasHistoricCategoryAdmin(string ticket)
		{
			bool hasAccess = false;
			var result = base.Execute("HistoricCategoryAdministrator", null, ticket);

			if (!string.IsNullOrEmpty(result))
			{
				// A reply of true parses to a JSON value whose text is "true", and that text is
				// what ValBool reads.
				hasAccess = Utility.ValBool( JsonValue.Parse(result).ToString(), false);
			}

			return hasAccess;
		}

		public bool HasTaskHistoricCategoryConsult(string ticket)
		{
			bool hasAccess = false;
			var result = base.Execute("HistoricCategoryConsult", null, ticket);

			if (!string.IsNullOrEmpty(result))
			{
				hasAccess = Utility.ValBool(JsonValue.Parse(result).ToString(), false);
			}

			return hasAccess;
		}

		public bool IsManager(string ticket)
		{
			bool isManager = false;

			var result = base.Execute("IsManager", null, ticket);

			if (!string.IsNullOrEmpty(result))
			{
				isManager = Utility.ValBool(JsonValue.Parse(result).ToString(), false);
			}

			return isManager;
		}

		public bool HasAccess(string ticket)
		{
			bool isManager = false;

			var result = base.Execute("HasAccess", null, ticket);

			if (!string.IsNullOrEmpty(result))
			{
				isManager = Utility.ValBool(JsonValue.Parse(result).ToString(), false);
			}

			return isManager;
		}

		public bool CanViewHistoryCatalog(string ticket, string login)
		{
			bool result = false;

			var param = new Dictionary<string, string>
			{
				{ "login", login }
			};

			var data = base.Execute("CanViewHistoryCatalog", param, ticket);

			if (!string.IsNullOrEmpty(data))
			{
				result = Utility.ValBool(JsonValue.Parse(data).ToString(), false);
			}

			return result;
		}

		public HistoricCategoryDetail GetUserLoginDetail(string ticket, string login)
		{
			var param = new Dictionary<string, string>
			{
				{ "login", login }
			};

			var result = base.Execute("GetUserLoginDetail", param, ticket);

			// A literal "null" reply means no detail exists, and it is returned as null instead of
			// being deserialized.
			if (!string.IsNullOrEmpty(result) && result != "null")
			{
				return JSONSerializer<HistoricCategoryDetail>.DeSerialize(result);
			}

			return null;
		}

		public HistoricCertificate GetLastCertificateDetail(string ticket, int itemID, string itemType, int userID)
		{
			// All IDs go as strings, because the parameters are a string dictionary.
			var param = new Dictionary<string, string>
			{
				{ "itemID", itemID.ToString()},
				{ "itemType", itemType},
				{ "userID", userID.ToString()}
			};

			var result = base.Execute("GetLastCertificateDetail", param, ticket);

			if (!string.IsNullOrEmpty(result) && result != "null")
			{
				return JSONSerializer<HistoricCertificate>.DeSerialize(result);
			}

			return null;
		}
	}
}
