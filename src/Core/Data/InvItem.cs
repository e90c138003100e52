/*
 * Maps the invitems table and also serves as the row type for queries that add computed columns,
 * such as a summed instock or a joined serialno. SQLite assigns the offlineinvitemid key on
 * insert, so invitemid is a separate plain column that a new local row may leave at zero. The
 * [Ignore] members parlevel, requestCount and Children live only in memory and are never read from
 * or written to the table.
 */
using Core.Views.Elements.DataLists.Cells;
using SQLite;
using System.Collections.ObjectModel;

namespace Core.Data
{
    [Table("invitems")]
    public class InvItem
    {
        [PrimaryKey, AutoIncrement] public int offlineinvitemid { get; set; }
        public int invitemid { get; set; }
        public int whid { get; set; }
        public int imasterid { get; set; }
        public double deliveredquantity { get; set; }
        public string deliveryuom { get; set; }
        public DateTime datedelivered { get; set; }
        /// <summary>
        /// Non-nullable, so an unset expiry holds DateTime.MinValue rather than null.
        /// </summary>
        public DateTime expirydate { get; set; }
        public int putaway { get; set; }
        public int accepted { get; set; }
        public double stockquantity { get; set; }
        public int invlocationid { get; set; }
        public int targetlocationid { get; set; }
        public decimal purchasedprice { get; set; }
        public string lotnumber { get; set; }
        public int picked { get; set; }
        public int pickedbyuserid { get; set; }
        public int shipped { get; set; }
        public int limbo { get; set; }
        public int leaked { get; set; }
        public DateTime datelost { get; set; }
        public int temp { get; set; }
        public string imastersku { get; set; }
        public string imasterupc { get; set; }
        public string imasteruom { get; set; }
        public string imasterdesc { get; set; }
        public string category { get; set; }
        public string userfield1 { get; set; }
        public string userfield2 { get; set; }
        public string userfield3 { get; set; }
        public string userfield4 { get; set; }
        public string userfield5 { get; set; }
        // filled by queries: sum(stockquantity) as instock, serials.serialno joined
        public int instock { get; set; }
        public string serialno { get; set; }
        [Ignore] public double parlevel { get; set; }
        [Ignore] public double requestCount { get; set; }
        /// <summary>
        /// Not initialised, so it is null until a caller assigns a collection.
        /// </summary>
        [Ignore] public ObservableCollection<StockAdjustItem> Children { get; set; }
    }
}
