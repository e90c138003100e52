/*
 * Maps the item lines of an offline transfer-order receipt, linked to TransferOrderReceiveOffline
 * through OfflineTransferOrderReceiveId. Quantities here are float, unlike the double used in the
 * other item tables. Serials sit in one string column, SerialNumbers, whose format is set by the
 * code that writes it.
 */
using SQLite;

namespace Core.Data
{
    [Table("transferorderitemreceiveoffline")]
    public class TransferOrderItemReceiveOffline
    {
        [PrimaryKey, AutoIncrement] public int OfflineTransferOrderItemId { get; set; }
        public int OfflineTransferOrderReceiveId { get; set; }
        public int CompanyId { get; set; }
        public int TransferOrderItemId { get; set; }
        public int ItemId { get; set; }
        public string Sku { get; set; }
        public string Description { get; set; }
        public float Quantity { get; set; }
        public string UOM { get; set; }
        public float AllocatedQuantity { get; set; }
        public float PickedQuantity { get; set; }
        public float DeliveredQuantity { get; set; }
        public float ShippedCount { get; set; }
        public float ReceivedQuantity { get; set; }
        public string SerialNumbers { get; set; }
        public int LocationId { get; set; }
    }
}
