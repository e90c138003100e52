/*
 * Maps poline rows, each carrying the pohid of its PurchaseOrderHeader. Quantities are stored as
 * double and the unit cost as decimal. No property is a [PrimaryKey], so sqlite-net cannot update
 * or delete a line through an instance.
 */
using SQLite;

namespace Core.Data
{
    [Table("poline")]
    public class PurchaseOrderLine
    {
        public int polid { get; set; }
        public int pohid { get; set; }
        public int polimasterid { get; set; }
        public string polvitemno { get; set; }
        public string poldesc { get; set; }
        public string poluom { get; set; }
        public double polqty { get; set; }
        public decimal polunitcost { get; set; }
        public double delivered { get; set; }
        // filled from the item master and by the receive screens
        [Ignore] public string userfield1 { get; set; }
        [Ignore] public string userfield2 { get; set; }
        [Ignore] public string userfield3 { get; set; }
        [Ignore] public string userfield4 { get; set; }
        [Ignore] public string userfield5 { get; set; }
        [Ignore] public int locationid { get; set; }
        [Ignore] public string location { get; set; }
        [Ignore] public int colorIndex { get; set; }
    }
}
