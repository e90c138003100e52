/*
 * Defines SQLite tables for offline order lines and serial numbers: customer order lines, transfer
 * order lines, and serials with their location and order reservations. Each line copies the item's
 * sku, upc and description onto its own row and keeps its warehouse and location by both id and
 * name, so a line can be shown from its row alone.
 */
using SQLite;
using System.ComponentModel;

namespace Core.Data
{
    [Table("offlinecustomerorderitem")]
    public class OfflineCustomerOrderItem
    {
        [PrimaryKey, AutoIncrement] public int offlinecustomerorderitemid { get; set; }
        public int CustomerOrderItemId { get; set; }
        public int CustomerOrderId { get; set; }
        public int CompanyId { get; set; }
        public int IMasterId { get; set; }
        public string SKU { get; set; }
        public string UPC { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Customer lines keep the ordered quantity and unit beside a separate Quantity; transfer
        /// lines have only Quantity and UOM.
        /// </summary>
        public double OrderQuantity { get; set; }
        public string OrderUOM { get; set; }
        public double Quantity { get; set; }
        public double CustomerPrice { get; set; }
        public double DiscountPercentage { get; set; }

        public bool PartOfKit { get; set; }
        public int ColorIndex { get; set; }
        public int WarehouseId { get; set; }
        public string WarehouseName { get; set; }
        public int LocationId { get; set; }
        public string LocationName { get; set; }
        public double AllocatedQuantity { get; set; }
        public double PickedQuantity { get; set; }
        public double ShippedQuantity { get; set; }
        public string LotNumber { get; set; } = null;
        public DateTime? ExpirationDate { get; set; }
        /// <summary>
        /// Serialized is a bool on the line, whereas item master flags are compared with 1.
        /// </summary>
        public bool Serialized { get; set; }
    }

    [Table("offlinetransferorderitem")]
    public class OfflineTransferOrderItem
    {
        /// <summary>
        /// Named offlineorderid like OfflineOrder's key, but it numbers rows of this table only.
        /// </summary>
        [PrimaryKey, AutoIncrement] public int offlineorderid { get; set; }
        public int TransferOrderItemId { get; set; }
        public int TransferOrderId { get; set; }
        public int CompanyId { get; set; }
        public int IMasterId { get; set; }
        public string SKU { get; set; }
        public string UPC { get; set; }
        public string Description { get; set; }
        public double Quantity { get; set; }
        public string UOM { get; set; }
        public int ColorIndex { get; set; }

        public int WarehouseId { get; set; }
        public string WarehouseName { get; set; }
        public int LocationId { get; set; }
        public string LocationName { get; set; }
        public double AllocatedQuantity { get; set; }
        public double PickedQuantity { get; set; }
        /// <summary>
        /// Null when a line has no lot, which is also the string default.
        /// </summary>
        public string LotNumber { get; set; } = null;
        public DateTime? ExpirationDate { get; set; }
        public bool Serialized { get; set; }
    }

    /// <summary>
    /// One serial number with its item, warehouse, location and client, plus four order ids for
    /// reservation and availability.
    /// </summary>
    [Table("offlineserial")]
    public class OfflineSerial
    {
        [PrimaryKey, AutoIncrement] public int offlineserialid { get; set; }
        public int SerialId { get; set; }
        public string SerialNumber { get; set; }
        public int CompanyId { get; set; }
        public int IMasterId { get; set; }
        public string SKU { get; set; }
        public string UPC { get; set; }
        public string Description { get; set; }
        public int WarehouseId { get; set; }
        public string WarehouseName { get; set; }
        public int LocationId { get; set; }
        public string LocationName { get; set; }
        public int ClientId { get; set; }
        /// <summary>
        /// Separate columns for customer and transfer orders; an unset id stays at the int default
        /// of 0.
        /// </summary>
        public int ReserveForOrderId { get; set; }
        public int ReserveForTransferId { get; set; }
        public int AvailableForCustomerOrderId { get; set; }
        public int AvailableForTransferOrderId { get; set; }
    }
}
