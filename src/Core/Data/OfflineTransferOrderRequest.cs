/*
 * Maps a locally saved transfer-order request to a table, storing each warehouse as a flat
 * id-and-name pair. transferOrderId is a string column, while the local key is an AutoIncrement
 * int.
 */
using Core.Rest;
using SQLite;

namespace Core.Data
{
    [Table("offlinetransferorderrequest")]
    public class OfflineTransferOrderRequest
    {
        [PrimaryKey, AutoIncrement] public int offlineTransferOrderRequestId { get; set; }
        public int companyId { get; set; }
        public string transferOrderId { get; set; }
        public int originWarehouseId { get; set; }
        public string originWarehouseName { get; set; }
        public int destinationWarehouseId { get; set; }
        public string destinationWarehouseName { get; set; }
        public DateTime RequiredBy { get; set; }
        public string note { get; set; }

        /// <summary>
        /// Builds a new WarehouseMini on every read, so changing the returned object leaves the
        /// stored id and name unchanged.
        /// </summary>
        public WarehouseMini OriginWarehouse => new WarehouseMini { WarehouseId = originWarehouseId, WarehouseName = originWarehouseName };
        public WarehouseMini DestinationWarehouse => new WarehouseMini { WarehouseId = destinationWarehouseId, WarehouseName = destinationWarehouseName };
    }
}
