/*
 * These types carry transfer order data to and from a JSON service via Newtonsoft attributes.
 * TransferOrderItemReceive is one server item line. TransferOrderItemReceiveExtra copies that line
 * and adds the quantity, serial numbers and location entered while receiving.
 * TransferOrderReceiveItem turns an Extra into the id, quantity and serial array shape.
 * TransferOrderReceive and its list wrapper hold whole orders with their items. Receivable also
 * reads these orders. TransferOrderRequest and its item type hold a transfer request. Its flat
 * warehouse ids and names are exposed as WarehouseMini objects.
 */
using Core.Data;
using Core.Lang;
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Core.Helpers;

namespace Core.Rest
{
    public class TransferOrderItemReceive
    {
        [JsonProperty("id")]
        public int TransferOrderItemId { get; set; }

        [JsonProperty("itemId")]
        public int ItemId { get; set; }

        [JsonProperty("sku")]
        public string Sku { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("quantity")]
        public float Quantity { get; set; }

        [JsonProperty("uom")]
        public string UOM { get; set; }

        [JsonProperty("allocatedQuantity")]
        public float AllocatedQuantity { get; set; }

        [JsonProperty("pickedQuantity")]
        public float PickedQuantity { get; set; }

        [JsonProperty("deliveredQuantity")]
        public float DeliveredQuantity { get; set; }

        [JsonProperty("shippedCount")]
        public float ShippedCount { get; set; }

        /// <summary>
        /// This property has no JsonProperty attribute, so Newtonsoft matches it by member name.
        /// The Extra constructor does not copy it.
        /// </summary>
        public int offlineTransferOrderItemId { get; set; }
    }

    public class TransferOrderItemReceiveExtra : TransferOrderItemReceive
    {
        /// <summary>
        /// This is a separate property from the inherited offlineTransferOrderItemId. The two names
        /// differ only in letter case.
        /// </summary>
        public int OfflineTransferOrderItemId { get; set; }
        public int OfflineTransferOrderId { get; set; }
        public float ReceivedQuantity { get; set; }
        /// <summary>
        /// Holds serial numbers as one comma-separated string. TransferOrderReceiveItem splits it
        /// into an array.
        /// </summary>
        public string SerialNumbers { get; set; }
        public int LocationId { get; set; }
        
        /// <summary>
        /// Copies the ten server fields from item. The offline ids, received quantity, serials and
        /// location keep their defaults for the caller to set. A null item leaves every field at
        /// its default.
        /// </summary>
        public TransferOrderItemReceiveExtra(TransferOrderItemReceive item = null)
        {
            if (item != null)
            {
                TransferOrderItemId = item.TransferOrderItemId;
                ItemId = item.ItemId;
                Sku = item.Sku;
                Description = item.Description;
                Quantity = item.Quantity;
                UOM = item.UOM;
                AllocatedQuantity = item.AllocatedQuantity;
                PickedQuantity = item.PickedQuantity;
                DeliveredQuantity = item.DeliveredQuantity;
                ShippedCount = item.ShippedCount;
            }
        }
    }

    public class TransferOrderReceiveItem
    {
        public int id { get; set; }
        public float quantity { get; set; }
        public string[] serialNumbers { get; set; }

        /// <summary>
        /// Takes the item line id and the received quantity, not the ordered one. Serials start as
        /// an empty array, so the array is never null.
        /// </summary>
        public TransferOrderReceiveItem(TransferOrderItemReceiveExtra item)
        {
            id = item.TransferOrderItemId;
            quantity = item.ReceivedQuantity;
            serialNumbers = new string[] { };
            // A split example: "A1,B2" gives ["A1","B2"]. No trimming is done, so "A1, B2" keeps a
            // leading space on the second serial. A null or empty string leaves the empty array.
            if (! string.IsNullOrEmpty(item.SerialNumbers))
            {
                serialNumbers = item.SerialNumbers.Split(',');
            }
        }
    }

    public class TransferOrderReceiveList
    {
        [JsonProperty("transferOrders")]
        public List<TransferOrderReceive> TransferOrderReceives { get; set; }

        /// <summary>
        /// The list starts empty, so code that adds orders needs no null check.
        /// </summary>
        public TransferOrderReceiveList()
        {
            TransferOrderReceives = new List<TransferOrderReceive>();
        }
    }

    public class TransferOrderReceive
    {
        [JsonProperty("id")]
        public int TransferOrderId { get; set; }

        [JsonProperty("originWarehouse")]
        public WarehouseMiniNewRest OriginWarehouse { get; set; }

        [JsonProperty("destinationWarehouse")]
        public WarehouseMiniNewRest DestinationWarehouse { get; set; }

        [JsonProperty("draft")]
        public bool Draft { get; set; }

        [JsonProperty("completed")]
        public bool Completed { get; set; }

        [JsonProperty("requiredBy")]
        public DateTime? RequiredBy { get; set; }

        [JsonProperty("createdDate")]
        public DateTime? CreatedDate { get; set; }

        [JsonProperty("preparedBy")]
        public UserMiniNewRest PreparedBy { get; set; }

        [JsonProperty("preparedDate")]
        public DateTime? PreparedDate { get; set; }

        [JsonProperty("shipVia")]
        public string ShipVia { get; set; }

        [JsonProperty("shipped")]
        public int Shipped { get; set; }

        [JsonProperty("deleted")]
        public bool Deleted { get; set; }

        [JsonProperty("deletedBy")]
        public UserMiniNewRest DeletedBy { get; set; }

        [JsonProperty("deletedDate")]
        public DateTime? DeletedDate { get; set; }

        [JsonProperty("cancelled")]
        public bool Cancelled { get; set; }

        [JsonProperty("cancelledBy")]
        public UserMiniNewRest CancelledBy { get; set; }

        [JsonProperty("cancelledDate")]
        public DateTime? CancelledDate { get; set; }

        [JsonProperty("cancelledReason")]
        public string CancelledReason { get; set; }

        [JsonProperty("notes")]
        public string Notes { get; set; }

        [JsonProperty("tags")]
        public List<Tag> Tags { get; set; }

        [JsonProperty("items")]
        public List<TransferOrderItemReceive> Items { get; set; }

        /// <summary>
        /// This is not mapped to JSON. Receivable exposes it as OfflineId for orders held locally.
        /// </summary>
        public int OfflineTransferOrderReceiveId { get; set; }

        /// <summary>
        /// Both lists start empty, so an order whose JSON lacks "tags" or "items" still has usable
        /// lists.
        /// </summary>
        public TransferOrderReceive()
        {
            Tags = new List<Tag>();
            Items = new List<TransferOrderItemReceive>();
        }
    }

    public class TransferOrderRequest
    {
        public int originWarehouseId {  get; set; }
        public string originWarehouseName { get; set; }
        public int destinationWarehouseId { get;  set; }
        public string destinationWarehouseName { set; get; }
        public DateTime requiredBy {  get; set; }
        public string notes { get;  set; }
        public string TransferOrderId { get; set; }
        public List<TransferOrderRequestItem> items { get;set; }
        public List<OfflineTransferOrderRequestItems> offlineItems { get; set; }
        public int OfflineTransferOrderId { get; set; }
        public int OfflineRequestId { get; set; }

        /// <summary>
        /// A read-only PascalCase alias for requiredBy. It has no setter.
        /// </summary>
        public DateTime RequiredBy 
        {
            get { return requiredBy; }
        }

        /// <summary>
        /// Builds a new WarehouseMini from the flat id and name on every get. Changes made to the
        /// returned object are not written back to this request.
        /// </summary>
        public WarehouseMini OriginWarehouse
        {
            get
            {
                return new WarehouseMini()
                {
                    WarehouseId = this.originWarehouseId,
                    WarehouseName = this.originWarehouseName
                };
            }
        }
        public WarehouseMini DestinationWarehouse
        {
            get
            {
                return new WarehouseMini()
                {
                    WarehouseId = this.destinationWarehouseId,
                    WarehouseName = this.destinationWarehouseName
                };
            }
        }

        /// <summary>
        /// Pairs an offline id with isRequest, which tells whether the id belongs to a request or a
        /// receive.
        /// </summary>
        public TransferOrderRequestOrReceive RequestOrReceive { get; set; }
    }

    

    public class TransferOrderRequestOrReceive
    {
        public int offlineId { get; set; }
        public bool isRequest { get; set; }
    }

    public class TransferOrderRequestItem
    {
        public int itemId { get; set; }
        public string sku { get; set; }
        public double quantity { get; set; }
        public double parlevel { get; set; }
        public double instock { get; set; }
        public double originwarehousestock { get; set; }
        public int id { get; set; }
    }

    public class User
    {

    }
}
