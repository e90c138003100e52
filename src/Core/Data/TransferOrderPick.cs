/*
 * Maps transferorderpick rows, each one picked quantity of a transfer-order item from a location.
 * lotnumber and expirationdate may be null, and the key is AutoIncrement.
 */
using SQLite;

namespace Core.Data
{
    [Table("transferorderpick")]
    public class TransferOrderPick
    {
        [PrimaryKey, AutoIncrement] public int transferorderpickid { get; set; }
        public int userid { get; set; }
        public int transferorderid { get; set; }
        public int transferorderitemid { get; set; }
        public int locationid { get; set; }
        public string? lotnumber { get; set; }
        public DateTime? expirationdate { get; set; }
        public Double quantity { get; set; }
        public int companyid { get; set; }
        public int whid { get; set; }
    }
}
