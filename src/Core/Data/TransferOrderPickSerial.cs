/*
 * Maps transferorderpickserial rows, one serial picked for a transfer-order item at a location,
 * with an AutoIncrement key.
 */
using SQLite;

namespace Core.Data
{
    [Table("transferorderpickserial")]
    public class TransferOrderPickSerial
    {
        [PrimaryKey, AutoIncrement] public int transferorderpickserialid { get; set; }
        public int transferorderid { get; set; }
        public int transferorderitemid { get; set; }
        public int locationid { get; set; }
        public string? serial { get; set; }
        public int companyid { get; set; }
        public int whid { get; set; }
    }
}
