/*
 * Maps itemmasteruom rows pairing imasterid with uomid, a whole-number quantity and a barcode; no
 * key is declared.
 */
using SQLite;

namespace Core.Data
{
    [Table("itemmasteruom")]
    public class ItemMasterUom
    {
        public int imuomid { get; set; }
        public int imasterid { get; set; }
        public int uomid { get; set; }
        public int quantity { get; set; }
        public string barcode { get; set; }
    }
}
