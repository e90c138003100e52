/*
 * Maps a transfer order between two warehouses from JSON, along with who prepared, claimed or
 * deleted it, its dates, status flags and counts. It also carries the allocated item lines and the
 * serials available per item and location. TransferOrderMini holds only the id, for lines that
 * point back to their order. TransferOrderResponse adds nothing to TransferOrderReceive, so a
 * response has exactly that shape.
 */
using Core.Data;
using Microsoft.Maui.Controls.Internals;
using Newtonsoft.Json;
using Sentry;
using System;
using System.Collections.Generic;

namespace Core.Rest
{
    public class TransferOrder
    {
        [JsonProperty("transferorderid")]
        public int TransferOrderId { get; set; }
        [JsonProperty("company")]
        public CompanyMini Company { get; set; }
        [JsonProperty("originwarehouse")]
        public WarehouseMini OriginWarehouse { get; set; }
        [JsonProperty("destinationwarehouse")]
        public WarehouseMini DestinationWarehouse { get; set; }
        [JsonProperty("preparedby")]
        public UserMini PreparedBy { get; set; }
        /// <summary>
        /// The dates are nullable, so a JSON null or a missing date reads as null instead of
        /// failing.
        /// </summary>
        [JsonProperty("prepareddate")]
        public DateTime? PreparedDate { get; set; }
        [JsonProperty("clientid")]
        public int ClientId { get; set; }
        [JsonProperty("ordernumber")]
        public string OrderNumber { get; set; }
        [JsonProperty("createddate")]
        public DateTime? CreatedDate { get; set; }
        [JsonProperty("shipmethod")]
        public string ShipMethod { get; set; }
        [JsonProperty("isdraft")]
        public bool IsDraft { get; set; }
        [JsonProperty("completed")]
        public bool Completed { get; set; }
        [JsonProperty("deleted")]
        public bool Deleted { get; set; }
        [JsonProperty("deletedby")]
        public UserMini DeletedBy { get; set; }
        [JsonProperty("requiredbydate")]
        public DateTime? RequiredByDate { get; set; }
        [JsonProperty("notes")]
        public string Notes { get; set; }
        [JsonProperty("pickprintdate")]
        public DateTime? PickPrintDate { get; set; }
        [JsonProperty("pickclaimer")]
        public UserMini PickClaimer { get; set; }
        [JsonProperty("weight")]
        public double Weight { get; set; }
        [JsonProperty("packages")]
        public int Packages { get; set; }
        [JsonProperty("partiallyallocated")]
        public bool PartiallyAllocated { get; set; }
        /// <summary>
        /// PickedCount, OrderedCount and DropShippedCount are whole-number totals taken as sent.
        /// Nothing here derives them from Items.
        /// </summary>
        [JsonProperty("pickedcount")]
        public int PickedCount { get; set; }
        [JsonProperty("orderedcount")]
        public int OrderedCount { get; set; }
        [JsonProperty("dropshipcount")]
        public int DropShippedCount { get; set; } 
        /// <summary>
        /// Each line is an allocation, so it carries its location, allocated and picked quantities
        /// and lot data, not just the ordered quantity.
        /// </summary>
        [JsonProperty("items")]
        public List<TransferOrderItemAllocation> Items { get; set; }
        /// <summary>
        /// These are the serials the order can draw from, grouped per item master and location.
        /// </summary>
        [JsonProperty("availableserials")]
        public List<AvailableSerials> AvailableSerials { get; set; }
    }

    public class TransferOrderMini
    {
        [JsonProperty("transferorderid")]
        public int TransferOrderId { get; set; }
    }

    public class TransferOrderResponse : TransferOrderReceive
    {

    }
}
