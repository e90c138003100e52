/*
 * Row of the SQLite warehouse table: a warehouse id and name.
 */
using SQLite;

namespace Core.Data
{
    [Table("warehouse")]
    public class Warehouse
    {
        public int whid { get; set; }
        public string whname { get; set; }
    }
}
