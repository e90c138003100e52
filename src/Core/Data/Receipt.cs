/*
 * Maps receipt rows whose receiptid SQLite assigns on insert. ReceivedNoPoItem and
 * ReceivedNoPoSerial rows carry that receiptid.
 */
using SQLite;

namespace Core.Data
{
    [Table("receipt")]
    public class Receipt
    {
        [PrimaryKey, AutoIncrement] public int receiptid { get; set; }
        public string ponumber { get; set; }
        public int invlocationid { get; set; }
        public int supplierid { get; set; }
        public int warehouseid { get; set; }
        public DateTime datedelivered { get; set; }
    }
}
