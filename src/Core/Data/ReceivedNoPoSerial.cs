/*
 * Maps receivednoposerial rows, one serial number each, tied to a receipt and a received item. The
 * two tied properties are [Ignore], so saving and reloading a row loses them.
 */
using SQLite;

namespace Core.Data
{
    [Table("receivednoposerial")]
    public class ReceivedNoPoSerial
    {
        public int receiptid { get; set; }
        public int receiveditemid { get; set; }
        public string ponumber { get; set; }
        public string serialno { get; set; }
        public int imasterid { get; set; }
        public int invlocationid { get; set; }
        [Ignore] public int tiedToViewModelId { get; set; }
        [Ignore] public string tiedWithUom { get; set; }
    }
}
