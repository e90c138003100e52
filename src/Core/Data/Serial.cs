using SQLite;

// The inventory database's serials table; InventoryDataAccess names it AlroRel.Models.Serial
// (Core.Data code that reads its columns aliases it, since Core.Rest.Serial is the JSON serial).
namespace AlroRel.Models
{
    [Table("serials")]
    public class Serial
    {
        [PrimaryKey] public int serialid { get; set; }
        public string serialno { get; set; }
        public int imasterid { get; set; }
        public int invlocationid { get; set; }
        public int reserved { get; set; }
        public int limbo { get; set; }
        public int damaged { get; set; }
        public int reservefororderid { get; set; }
        public int reservefortransferid { get; set; }
    }
}
