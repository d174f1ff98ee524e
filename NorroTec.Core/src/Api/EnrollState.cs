/*
 * Defines the SQLite row that stores per-enrollment state, with every value kept as a string.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Definitions;
using NorroTec.Core.Enum;
using NorroTec.Core.Model;
using NorroTec.Core.Page;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using NorroTec.Core.Services;
using System.Net.Http;
using System.Web;

namespace NorroTec.Core.Api
{
    /// <summary>
    /// Maps to the "enrollstate" table.
    /// </summary>
    [Table("enrollstate")]
    public class EnrollState
    {
        /// <summary>
        /// Primary key, so at most one row exists per enrollment id.
        /// </summary>
        [PrimaryKey]
        public int EnrollID { get; set; }

        public string _children { get; set; }

        public string score_children { get; set; }

        public string student_id { get; set; }

        public string student_name { get; set; }

        public string lesson_status { get; set; }

        public string score_raw { get; set; }

        public string lesson_location { get; set; }

        public string suspend_data { get; set; }

        public string session_time { get; set; }

        public string credit { get; set; }

        public string entry { get; set; }

        public string lesson_mode { get; set; }

        public string exit { get; set; }

        public string finish { get; set; }
    }
}
