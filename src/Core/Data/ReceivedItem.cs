/*
 * Maps receiveditem rows for a purchase-order line. datedelivered and expirydate are kept as
 * strings, so their format is whatever the writing code stored.
 */
using SQLite;

namespace Core.Data
{
    [Table("receiveditem")]
    public class ReceivedItem
    {
        public int polid { get; set; }
        public int pohid { get; set; }
        public int invlocationid { get; set; }
        public string delivereduom { get; set; }
        public double deliveredquantity { get; set; }
        public decimal purchasedprice { get; set; }
        public string datedelivered { get; set; }
        public string lotnumber { get; set; }
        public string expirydate { get; set; }
    }
}
