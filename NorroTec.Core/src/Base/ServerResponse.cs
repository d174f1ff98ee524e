/*
 * SQLite row for one stored API response, keyed by method plus parameters, so each call keeps at
 * most one row.
 */
using SQLite;

namespace NorroTec.Core.Base
{
    [TableAttribute("ServerResponse")]
    public class ServerResponse
    {
        [PrimaryKey]
        public string MethodAndParameters { get; set; }
        public string Result { get; set; }
    }
}
