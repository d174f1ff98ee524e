/*
 * SQLite row type stored in the table enrollstate, with EnrollID as primary key, so each id maps
 * to one stored row. Every other property is a text column that holds its value as a string.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Model;
using Newtonsoft.Json;
using SQLite;

namespace NorroTec.Core.Api
{
    [Table("enrollstate")]
    public class EnrollState
    {
        [PrimaryKey]
        public int EnrollID { get; set; }

        /// <summary>
        /// Column names follow the property names as written, leading underscore included.
        /// </summary>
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
