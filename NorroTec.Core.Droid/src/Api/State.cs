/*
 * SQLite table state holding string values under unique keys, with an information date and a
 * Synced flag for each row.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Model;
using Newtonsoft.Json;
using SQLite;
using System;

namespace NorroTec.Core.Api
{
    [Table("state")]
    public class State
    {
        [PrimaryKey]
        public string Key { get; set; }
        public string Value { get; set; }
        public DateTime InformationDate { get; set; }
        public bool Synced { get; set; }
    }
}
