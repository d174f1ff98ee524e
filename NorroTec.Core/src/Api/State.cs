/*
 * Defines a SQLite key–value row with a date and a sync flag.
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
using System;
using System.Net.Http;
using System.Web;

namespace NorroTec.Core.Api
{
    /// <summary>
    /// Maps to the "state" table.
    /// </summary>
    [Table("state")]
    public class State
    {
        /// <summary>
        /// Primary key, so each key holds only one value.
        /// </summary>
        [PrimaryKey]
        public string Key { get; set; }

        public string Value { get; set; }

        public DateTime InformationDate { get; set; }

        /// <summary>
        /// Is a flag that is stored with each row.
        /// </summary>
        public bool Synced { get; set; }
    }
}
