/*
 * Defines the JSON shapes for customer-order items: the base item; an allocation that adds
 * warehouse, location and the allocated, picked and shipped quantities; and a pick record. A pick
 * is built either from an allocation, starting at quantity zero, or from a stored
 * CustomerOrderPick, copying its quantity. In both cases the Serials list starts empty and the
 * caller adds serial numbers to it.
 */
using Core.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Core.Rest
{
    public class CustomerOrderItem
    {
        [JsonProperty("customerorderitemid")]
        public int CustomerOrderItemId { get; set; }
        [JsonProperty("customerorder")]
        public CustomerOrderMini CustomerOrder { get; set; }
        [JsonProperty("company")]
        public CompanyMini Company { get; set; }
        [JsonProperty("itemmaster")]
        public ItemMasterMini ItemMaster { get; set; }
        [JsonProperty("orderquantity")]
        public double OrderQuantity { get; set; }
        [JsonProperty("orderuom")]
        public string OrderUOM { get; set; }
        [JsonProperty("quantity")]
        public double Quantity { get; set; }
        [JsonProperty("customerprice")]
        public double CustomerPrice { get; set; }
        [JsonProperty("discountpercentage")]
        public double DiscountPercentage { get; set; }
        [JsonProperty("partofkit")]
        public bool PartOfKit { get; set; }
        /// <summary>
        /// Has no JsonProperty, so Newtonsoft.Json uses its own name, ColorIndex, and fills it only
        /// from a matching key.
        /// </summary>
        public int ColorIndex { get; set; }
    }

    /// <summary>
    /// An allocation whose Location is null cannot be turned into a CustomerOrderItemPick, because
    /// that constructor reads Location.Id.
    /// </summary>
    public class CustomerOrderItemAllocation : CustomerOrderItem
    {
        [JsonProperty("warehouse")]
        public WarehouseMini Warehouse { get; set; }
        [JsonProperty("location")]
        public LocationMini Location { get; set; }
        [JsonProperty("allocatedquantity")]
        public double AllocatedQuantity { get; set; }
        [JsonProperty("pickedquantity")]
        public double PickedQuantity { get; set; }
        [JsonProperty("shippedquantity")]
        public double ShippedQuantity { get; set; }
        [JsonProperty("lotnumber")]
        public string LotNumber { get; set; }
        [JsonProperty("expirationdate")]
        public DateTime? ExpirationDate { get; set; }
        [JsonProperty("serialized")]
        public bool Serialized { get; set; }

        /// <summary>
        /// Userfield1 to Userfield5, LineItemQuantity and SerialsQtyMatchPickedQty have no
        /// JsonProperty, so they go by their own names in JSON.
        /// </summary>
        public string Userfield1 { get; set; }
        public string Userfield2 { get; set; }
        public string Userfield3 { get; set; }
        public string Userfield4 { get; set; }
        public string Userfield5 { get; set; }

        public double LineItemQuantity { get; set; }
        /// <summary>
        /// Starts false for each new allocation until code sets it.
        /// </summary>
        public bool SerialsQtyMatchPickedQty { get; set; } = false;
    }

    public class CustomerOrderItemPick
    {
        [JsonProperty("customerorderitemid")]
        public int CustomerOrderItemId { get; set; }
        [JsonProperty("locationid")]
        public int LocationId { get; set; }
        [JsonProperty("lotnumber")]
        public string LotNumber { get; set; }
        [JsonProperty("expirationdate")]
        public DateTime? ExpirationDate { get; set; }
        [JsonProperty("serials")]
        public List<string> Serials { get; set; }
        [JsonProperty("quantity")]
        public double Quantity { get; set; }

        /// <summary>
        /// Neither constructor sets it, so it stays false until the caller assigns it.
        /// </summary>
        public bool Serialized { get; set; }

        /// <summary>
        /// item.Location must not be null, since its Id is read.
        /// </summary>
        public CustomerOrderItemPick(CustomerOrderItemAllocation item)
        {
            CustomerOrderItemId = item.CustomerOrderItemId;
            LocationId = item.Location.Id;
            LotNumber = item.LotNumber;
            ExpirationDate = item.ExpirationDate;
            Serials = new List<string>();
            // Starts at zero, not at AllocatedQuantity or PickedQuantity.
            Quantity = 0;
        }
        /// <summary>
        /// Copies a stored pick, including its quantity; serials are not carried over, so the list
        /// starts empty.
        /// </summary>
        public CustomerOrderItemPick(CustomerOrderPick item)
        {
            CustomerOrderItemId = item.customerorderitemid;
            LocationId = item.locationid;
            LotNumber = item.lotnumber;
            ExpirationDate = item.expirationdate;
            Serials = new List<string>();
            Quantity = item.quantity;
        }
    }
}
