/*
 * Reads a user's miles: the statement list, the score, and whether scoring tasks exist. Each
 * method sets offlineAccess itself before Execute, and only HasTaskMilesScore runs with it on.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Model;
using System.Collections.Generic;
using System.Json;
using System.Linq;

namespace NorroTec.Core.Api
{
    public class ApiMiles : CallServer
    {
        public ApiMiles(Server server)
        {
            controller = "Miles";
            this.server = server;
            offlineAccess = false;
        }

        public List<UserMilesStatement> GetUserMilesStatement(string ticket)
        {
            offlineAccess = false;
            var result = new List<UserMilesStatement>();

            var response = Execute("GetUserMilesStatement", null, ticket);

            if (!string.IsNullOrEmpty(response) && response != "null")
                result.AddRange(JSONSerializer<List<UserMilesStatement>>.DeSerialize(response));

            // Sorted by ExpirationDateOrder, with ObjectDescription breaking ties; an empty or
            // "null" reply gives an empty list.
            return result.OrderBy(item => item.ExpirationDateOrder).ThenBy(item => item.ObjectDescription).ToList();
        }

        public int GetUserMilesScore(string ticket)
        {
            offlineAccess = false;
            var result = 0;

            var response = Execute("GetUserMilesScore", null, ticket);

            if (!string.IsNullOrEmpty(response))
                result = Utility.ValInt(JsonValue.Parse(response).ToString(), 0);

            return result;
        }

        public bool HasTaskMilesScore(string ticket)
        {
            var ok = false;
            offlineAccess = true;

            var result = Execute("HasTaskMilesScore", null, ticket);
            if (!string.IsNullOrEmpty(result))
                ok = Utility.ValBool(JsonValue.Parse(result).ToString(), false);

            return ok;
        }
    }
}
