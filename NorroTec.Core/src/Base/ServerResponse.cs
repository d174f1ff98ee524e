using SQLite;

namespace NorroTec.Core.Base
{
    /// <summary>
    /// One cached answer per controller, method, parameter and ticket key, with the raw JSON body.
    /// </summary>
    [TableAttribute("ServerResponse")]
    public class ServerResponse
    {
        [PrimaryKey]
        public string MethodAndParameters { get; set; }
        public string Result { get; set; }
    }
}
