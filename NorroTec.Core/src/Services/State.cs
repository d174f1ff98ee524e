/*
 * SQLite row of table "state" keyed by Key; SyncOfflineDataService splits Key on '|' and sets
 * Synced after uploading Value.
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

        public State()
        {
        }
    }
}
