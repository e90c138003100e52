/*
 * Maps the invlocations table, keyed by ilid, which callers must set because it is not
 * AutoIncrement. The two [Ignore] flags are kept in memory only and are never stored.
 */
using SQLite;

namespace Core.Data
{
    [Table("invlocations")]
    public class InvLocation
    {
        [PrimaryKey] public int ilid { get; set; }
        public int warehouseid { get; set; }
        public string ilname { get; set; }
        public string ildescription { get; set; }
        public int ildefault { get; set; }
        public int ilgoodsin { get; set; }
        public int lft { get; set; }
        public int rgt { get; set; }
        public DateTime LastCompletedDate { get; set; }
        [Ignore] public bool AddedToCycleCount { get; set; }
        [Ignore] public bool AlreadyInCycleCount { get; set; }
    }
}
