/*
 * SQLite row of table state: a value stored under a unique key, with a date and a sync flag.
 */
using System;
using SQLite;

namespace NorroTec.Core.Droid
{
    [Table("state")]
    public class State
    {
        [PrimaryKey]
        public String Key { get; set; }
        public String Value { get; set; }
        public DateTime InformationDate { get; set; }
        public bool Synced { get; set; }
    }
}
