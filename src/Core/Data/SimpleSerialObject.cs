/*
 * Maps invitemsserialrest rows, keyed by an AutoIncrement id and holding company, warehouse,
 * location and item-master ids.
 */
using SQLite;

namespace Core.Data
{
    [Table("invitemsserialrest")]
    public class SimpleSerialObject
    {
        [PrimaryKey, AutoIncrement] public int invitemserialrestid { get; set; }
        public int companyid { get; set; }
        public int warehouseId { get; set; }
        public int invlocationid { get; set; }
        public int imasterid { get; set; }
    }
}
