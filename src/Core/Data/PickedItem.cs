/*
 * Maps pickeditem rows, each recording a picked quantity from a location. Each row carries both
 * customer-order and transfer-order ids and has no key; expirydate may be null.
 */
using SQLite;

namespace Core.Data
{
    [Table("pickeditem")]
    public class PickedItem
    {
        public int pickedby { get; set; }
        public int customerorderid { get; set; }
        public int customerorderitemid { get; set; }
        public int transferorderid { get; set; }
        public int transferorderitemid { get; set; }
        public int pickedfromlocationid { get; set; }
        public string lotnumber { get; set; }
        public DateTime? expirydate { get; set; }
        public double pickedquantity { get; set; }
        public DateTime pickeddate { get; set; }
    }
}
