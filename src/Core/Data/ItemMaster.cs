/*
 * Maps the itemmaster table, keyed by imasterid, which callers supply because it is not
 * AutoIncrement. Flags such as active, perishable, serialized and tracklot are stored as int
 * rather than bool. Price is decimal while the weight and econorder columns are double. The same
 * five userfield names also appear on InvItem and on PurchaseOrderLine.
 */
using SQLite;

namespace Core.Data
{
    [Table("itemmaster")]
    public class ItemMaster
    {
        [PrimaryKey] public int imasterid { get; set; }
        public int clientid { get; set; }
        public int categoryid { get; set; }
        public string imastersku { get; set; }
        public string imasterupc { get; set; }
        public string imasterdesc { get; set; }
        public string imasteruom { get; set; }
        public string imastercategory { get; set; }
        public string imasterimage { get; set; }
        public decimal imasterprice { get; set; }
        public double imastereconorder { get; set; }
        public int imasterleadtime { get; set; }
        public double imasterweight { get; set; }
        public int imasterkit { get; set; }
        public int active { get; set; }
        public int leakageriskid { get; set; }
        public int minccfrequencyid { get; set; }
        public int perishable { get; set; }
        public int serialized { get; set; }
        public int tracklot { get; set; }
        public string userfield1 { get; set; }
        public string userfield2 { get; set; }
        public string userfield3 { get; set; }
        public string userfield4 { get; set; }
        public string userfield5 { get; set; }
    }
}
