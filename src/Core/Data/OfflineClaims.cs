/*
 * Maps offlineclaims rows, keyed by an id that SQLite assigns on insert. Each row holds a userid
 * and companyid beside four order and cycle-count ids.
 */
using SQLite;

namespace Core.Data
{
    [Table("offlineclaims")]
    public class OfflineClaims
    {
        [PrimaryKey, AutoIncrement] public int offlineclaimid { get; set; }
        public int userid { get; set; }
        public int customerorderid { get; set; }
        public int transferorderid { get; set; }
        public int cyclecountid { get; set; }
        public int offlinecyclecountid { get; set; }
        public int companyid { get; set; }
    }
}
