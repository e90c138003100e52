/*
 * Defines the SQLite tables for cycle count work kept on the device: count headers, their
 * locations, the item masters expected at each location, counted results per item and location,
 * removed locations, and stock adjustment headers with their item counts. Rows carry both server
 * ids and the local auto-increment ids of their parents, for example CycleCountId beside
 * OfflineCycleCountId, so a child can be joined to its parent through either id. Every table has a
 * company id column.
 */
using SQLite;
using System.ComponentModel;

namespace Core.Data
{
    /// <summary>
    /// Counted result for one item at one cycle count location, with expected, found and damaged
    /// quantities. It lives in table cyclecountlocationcomplete, whose name differs from the class
    /// name, so raw SQL must use the table name.
    /// </summary>
    [Table("cyclecountlocationcomplete")]
    public class CycleCountLocationCount
    {
        /// <summary>
        /// The auto-increment key; cyclecountlocationid below is a separate column.
        /// </summary>
        [PrimaryKey, AutoIncrement] public int cyclecountlocationlocationid { get; set; }
        public int cyclecountid { get; set; }
        public int cyclecountlocationid { get; set; }
        public int userid { get; set; }
        public int imasterid { get; set; }
        public string lotnumber { get; set; }
        public DateTime? expirationdate { get; set; }
        public string serial { get; set; }
        public double expected { get; set; }
        public double found { get; set; }
        public double damaged { get; set; }
        public int companyid { get; set; }
        public int offlinecyclecountid { get; set; }
        public int offlinecyclecountlocationid { get; set; }
        public int locationid { get; set; }
        public int draft { get; set; }
        public int unexpected { get; set; }
    }

    /// <summary>
    /// Header of one cycle count, with claim, start, completion and approval state, each paired
    /// with the user id and name involved.
    /// </summary>
    [Table("offlinecyclecount")]
    public class OfflineCycleCount
    {
        [PrimaryKey, AutoIncrement] public int offlinecyclecountid { get; set; }
        public int CycleCountId { get; set; }
        public int CompanyId { get; set; }
        public int WarehouseId { get; set; }
        public string WarehouseName { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }
        public int CounterUserId { get; set; }
        public string CounterUserName { get; set; }
        public bool Claimed { get; set; }
        public int ClaimerUserId { get; set; }
        public string ClaimerUserName { get; set; }
        public DateTime? DateStarted { get; set; }
        public bool InProgress { get; set; }
        public bool Completed { get; set; }
        public int CompletedByUserId { get; set; }
        public string CompletedByUserName { get; set; }
        public DateTime? CompletedDate { get; set; }
        public bool Approved { get; set; }
        public int ApprovedByUserId { get; set; }
        public string ApprovedByUserName { get; set; }
        public DateTime? ApprovedDate { get; set; }
        public double Accuracy { get; set; }
        public int LocationCount { get; set; }
        public int CompletedLocationCount { get; set; }
        public int ColorIndex { get; set; }
        public bool MadeOffline { get; set; }
        public string NotifyEmail { get; set; }
    }

    [Table("offlinecyclecountlocation")]
    public class OfflineCycleCountLocation
    {
        [PrimaryKey, AutoIncrement] public int offlinecyclecountlocationid { get; set; }
        public int CycleCountLocationId { get; set; }
        public int CycleCountId { get; set; }
        public int OfflineCycleCountId { get; set; }
        public int CompanyId { get; set; }
        public bool Completed { get; set; }
        public int LocationId { get; set; }
        public string LocationName { get; set; }
        /// <summary>
        /// Item master ids are kept in one string column rather than as child rows.
        /// </summary>
        public string ItemMasterIds { get; set; }
        public int ColorIndex { get; set; }
        public int Draft { get; set; }
    }

    /// <summary>
    /// Linked through OfflineStockAdjustementId rather than a cycle count id.
    /// </summary>
    [Table("offlinecyclecountitemcount")]
    public class OfflineCycleCountItemCount
    {
        [PrimaryKey, AutoIncrement] public int offlinecyclecountitemcountid { get; set; }
        public int IMasterId { get; set; }
        public string LotNumber { get; set; }
        /// <summary>
        /// A plain DateTime, unlike the nullable dates elsewhere, so a row without an expiry holds
        /// DateTime.MinValue.
        /// </summary>
        public DateTime ExpirationDate { get; set; }
        public String Serial { get; set; }
        public double Expected { get; set; }
        public double Found { get; set; }
        public double Damaged { get; set; }
        public int OfflineStockAdjustementId { get; set; }
        public int LocationId { get; set; }
        public string LocationName { get; set; }
        public int CompanyId { get; set; }

    }

    /// <summary>
    /// Header of an offline stock adjustment: the item, warehouse, client and a note.
    /// </summary>
    [Table("offlinestockadjustment")]
    public class OfflineStockAdjustment
    {
        [PrimaryKey, AutoIncrement] public int offlinestockadjustmentid { get; set; }
        public int IMasterId { get; set; }
        public string IMasterSku { get; set; }
        public int WarehouseId { get; set; }
        public string WarehouseName { get; set; }
        public int ClientId { get; set; }
        public string ClientName { get; set; }
        public string Note { get; set; }
        public int CompanyId { get; set; }
        public int OfflineInvItemId { get; set; }
    }

    [Table("offlineitemmaster")]
    public class OfflineItemMaster
    {
        [PrimaryKey, AutoIncrement] public int offlineitemmasterid { get; set; }
        public int IMasterId { get; set; }
        public int CycleCountLocationId { get; set; }
        public int CycleCountId { get; set; }
        public string SKU { get; set; }
        public string Description { get; set; }
        public string UOM { get; set; }
        public string LotNumber { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public String Serial { get; set; }
        /// <summary>
        /// An int here, while the count tables keep expected quantities as doubles.
        /// </summary>
        public int Expected { get; set; }
        public int OfflineCycleCountLocationId { get; set; }
        public int OfflineCycleCountId { get; set; }
        public int CompanyId { get; set; }
    }

    [Table("offlineremovedcyclecountlocation")]
    public class OfflineRemovedCycleCountLocation
    {
        /// <summary>
        /// Unlike the other tables this key has no PrimaryKey or AutoIncrement attribute, so SQLite
        /// treats it as an ordinary column and does not number it.
        /// </summary>
        public int offlineRemovedId { get; set; }
        public int cycleCountId { get; set; }
        public int cycleCountLocationId { get; set; }
        public int offlineCycleCountId { get; set; }
        public int offlineCycleCountLocationId { get; set; }
        public int companyId { get; set; }
    }
}
