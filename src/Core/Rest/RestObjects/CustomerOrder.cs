/*
 * Defines the JSON shapes of a customer order, which Newtonsoft.Json maps by the name in each
 * JsonProperty. A CustomerOrder carries its customer, its claimer, its counts, its allocated item
 * lines and its available serials. The two lists stay null when the JSON omits them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Core.Rest
{
    public class CustomerOrder
    {
        [JsonProperty("customerorderid")]
        public int CustomerOrderId { get; set; }
        [JsonProperty("customer")]
        public CustomerMini Customer { get; set; }
        [JsonProperty("ordernumber")]
        public string OrderNumber { get; set; }
        /// <summary>
        /// Nullable, so a missing or null ordereddate reads as null.
        /// </summary>
        [JsonProperty("ordereddate")]
        public DateTime? OrderedDate { get; set; }
        /// <summary>
        /// A missing preferwhid leaves 0.
        /// </summary>
        [JsonProperty("preferwhid")]
        public int PreferWhId { get; set; }
        [JsonProperty("pickclaimer")]
        public UserMini PickClaimer { get; set; }
        [JsonProperty("partiallyallocated")]
        public bool PartiallyAllocated { get; set; }
        [JsonProperty("pickedcount")]
        public int PickedCount { get; set; }
        [JsonProperty("orderedcount")]
        public int OrderedCount { get; set; }
        /// <summary>
        /// The JSON key dropshipcount fills DropShippedCount, so the names differ.
        /// </summary>
        [JsonProperty("dropshipcount")]
        public int DropShippedCount { get; set; }
        [JsonProperty("items")]
        public List<CustomerOrderItemAllocation> Items { get; set; }
        [JsonProperty("availableserials")]
        public List<AvailableSerials> AvailableSerials { get; set; }
    }

    public class CustomerOrderMini
    {
        // Callers keep the customer order id in this member (OfflineCustomerOrderItem.CustomerOrderId).
        [JsonProperty("customerorderid")]
        public int CompanyId { get; set; }
    }

    public class CustomerMini
    {
        [JsonProperty("customerid")]
        public int CustomerId { get; set; }
        [JsonProperty("fullname")]
        public string FullName { get; set; }
    }
}
