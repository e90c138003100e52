/*
 * Maps userrestrictwarehouses rows of a userid with warehouseid, warehousegroupid and
 * warehouseIdFromGroup columns.
 */
using SQLite;

namespace Core.Data
{
    [Table("userrestrictwarehouses")]
    public class UserRestrictWarehouses
    {
        public int userid { get; set; }
        public int warehouseid { get; set; }
        public int warehousegroupid { get; set; }
        public int warehouseIdFromGroup { get; set; }
    }
}
