/*
 * Reads the user's miles data from the "Miles" controller: a sorted statement of entries, a
 * numeric score and a flag for whether a miles-scoring task exists. Replies are either
 * deserialized as lists or parsed as JSON and then converted with the Utility.ValInt and
 * Utility.ValBool helpers.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Definitions;
using NorroTec.Core.Model;
using System.Collections.Generic;
using System.Json;
using System.Linq;
using System.Net.Http;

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
            List<UserMilesStatement> milesStatements = new List<UserMilesStatement>();
            string ret = Execute("GetUserMilesStatement", null, ticket);
            if (!string.IsNullOrEmpty(ret) && ret != "null")
            {
                milesStatements.AddRange(JSONSerializer<List<UserMilesStatement>>.DeSerialize(ret));
            }

            // Sorts by ExpirationDateOrder and then by ObjectDescription, so entries with equal
            // expiration order appear alphabetically. An empty or "null" reply yields an empty
            // list.
            return milesStatements.OrderBy(item => item.ExpirationDateOrder).ThenBy(item => item.ObjectDescription).ToList();
        }

        public int GetUserMilesScore(string ticket)
        {
            offlineAccess = false;
            int ret = 0;
            string retother = Execute("GetUserMilesScore", null, ticket);
            if (!string.IsNullOrEmpty(retother))
            {
                // The score defaults to 0 when the reply is empty or its text is not read as an
                // integer.
                ret = Base.Utility.ValInt(JsonValue.Parse(retother).ToString(), 0);
            }

            return ret;
        }

        public bool HasTaskMilesScore(string ticket)
        {
            // Unlike the other two methods, this call runs with offlineAccess set to true.
            offlineAccess = true;
            bool ret = false;
            string retother = Execute("HasTaskMilesScore", null, ticket);
            if (!string.IsNullOrEmpty(retother))
            {
                ret = Base.Utility.ValBool(JsonValue.Parse(retother).ToString(), false);
            }

            return ret;
        }
    }
}
