/*
 * Maps inventory-database tables for sqlite-net, each class bound to the table named in its
 * [Table] attribute. Apart from CycleCount and CycleCountLocation, each class carries only its key
 * column, so reads and writes through those types touch just that column. SQLite assigns the
 * AutoIncrement keys on insert; callers must set the other keys.
 */
using SQLite;

// Inventory-database tables that InventoryDataAccess/CycleCountDataAccess name as AlroRel.Models.*
// and that have no Core.Data class (their simple names are taken by Core.Rest classes or unused elsewhere).
namespace AlroRel.Models
{
    [Table("customerorder")]
    public class CustomerOrder
    {
        [PrimaryKey] public int customerorderid { get; set; }
    }

    [Table("customerorderitems")]
    public class CustomerOrderItems
    {
        [PrimaryKey] public int customerorderitemid { get; set; }
    }

    [Table("customerorderstatus")]
    public class CustomerOrderStatus
    {
        [PrimaryKey] public int customerorderstatusid { get; set; }
    }

    [Table("cyclecount")]
    public class CycleCount
    {
        [PrimaryKey] public int ccid { get; set; }
        public int whid { get; set; }
        public int userid { get; set; }
        public int claimerid { get; set; }
        /// <summary>
        /// Nullable, so a NULL column reads back as null rather than DateTime.MinValue.
        /// </summary>
        public DateTime? datestarted { get; set; }
    }

    [Table("cyclecountitem")]
    public class CycleCountItem
    {
        [PrimaryKey] public int cyclecountitemid { get; set; }
    }

    // also the result of "select lastcompleted as completeddate, active from cyclecountlocationhistory"
    [Table("cyclecountlocation")]
    public class CycleCountLocation
    {
        /// <summary>
        /// No property here is a [PrimaryKey], so sqlite-net can insert and query these rows but
        /// cannot update or delete them through an instance.
        /// </summary>
        public int ccid { get; set; }
        public int invlocid { get; set; }
        public DateTime completeddate { get; set; }
        /// <summary>
        /// Nullable, because the history query can return NULL for active.
        /// </summary>
        public bool? active { get; set; }
    }

    [Table("itemmovement")]
    public class ItemMovement
    {
        [PrimaryKey, AutoIncrement] public int itemmovementid { get; set; }
    }

    [Table("itemserial")]
    public class ItemSerial
    {
        [PrimaryKey] public int itemserialid { get; set; }
    }

    [Table("itemstockchanges")]
    public class ItemStockChange
    {
        [PrimaryKey, AutoIncrement] public int itemstockchangeid { get; set; }
    }

    [Table("syncitem")]
    public class SyncItem
    {
        [PrimaryKey, AutoIncrement] public int syncitemid { get; set; }
    }
}
