/*
 * Maps receivedserial rows, each one serial number recorded against a polid.
 */
using SQLite;

namespace Core.Data
{
    [Table("receivedserial")]
    public class ReceivedSerial
    {
        public string serialno { get; set; }
        public int polid { get; set; }
        public int imasterid { get; set; }
        public int invlocationid { get; set; }
    }
}
