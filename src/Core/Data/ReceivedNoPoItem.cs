/*
 * Maps receivednopoitem rows, each belonging to a Receipt through receiptid and keyed by an
 * AutoIncrement receiveditemid that ReceivedNoPoSerial rows also carry. Dates are stored as
 * strings, and ViewModelId exists in memory only.
 */
using SQLite;

namespace Core.Data
{
    [Table("receivednopoitem")]
    public class ReceivedNoPoItem
    {
        [PrimaryKey, AutoIncrement] public int receiveditemid { get; set; }
        public int receiptid { get; set; }
        public string ponumber { get; set; }
        public int imasterid { get; set; }
        public int invlocationid { get; set; }
        public int invtargetlocationid { get; set; }
        public string delivereduom { get; set; }
        public double deliveredquantity { get; set; }
        public decimal purchasedprice { get; set; }
        public string datedelivered { get; set; }
        public string lotnumber { get; set; }
        public string expirydate { get; set; }
        [Ignore] public int ViewModelId { get; set; }
    }
}
