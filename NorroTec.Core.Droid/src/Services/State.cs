/*
 * SQLite row in table "state"; SyncOfflineDataService reads Key as '|'-separated parts.
 */
using SQLite;
using System;

namespace NorroTec.Core.Services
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
