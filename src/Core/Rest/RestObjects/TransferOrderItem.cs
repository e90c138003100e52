/*
 * Maps transfer order lines from JSON and builds pick records from them. TransferOrderItem is the
 * ordered line. TransferOrderItemAllocation extends it with where and how much is allocated and
 * picked, plus some fields that have no JSON key. TransferOrderItemPick records what is picked
 * against one line and location, and is built either from an allocation or from a stored
 * TransferOrderPick.
 */
using Core.Data;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Internals;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;

namespace Core.Rest
{
    public class TransferOrderItem
    {
        [JsonProperty("transferorderitemid")]
        public int TransferOrderItemId
        {
            get; set;
        }
        [JsonProperty("transferorder")]
        public TransferOrderMini TransferOrder { get; set; }
        [JsonProperty("company")]
        public CompanyMini Company { get; set; }
        [JsonProperty("itemmaster")]
        public ItemMasterMini ItemMaster { get; set; }
        [JsonProperty("quantity")]
        public double Quantity { get; set; }
        [JsonProperty("uom")]
        public string UOM { get; set; }
        /// <summary>
        /// This has no JsonProperty, so Newtonsoft reads and writes it under its own name,
        /// ColorIndex.
        /// </summary>
        public int ColorIndex { get; set; }
    }

    public class TransferOrderItemAllocation : TransferOrderItem
    {
        [JsonProperty("warehouse")]
        public WarehouseMini Warehouse { get; set; }
        [JsonProperty("location")]
        public LocationMini Location { get; set; }
        [JsonProperty("allocatedquantity")]
        public double AllocatedQuantity  { get; set; }
        [JsonProperty("pickedquantity")]
        public double PickedQuantity  { get; set; }
        [JsonProperty("lotnumber")]
        public string LotNumber  { get; set; }
        [JsonProperty("expirationdate")]
        public DateTime? ExpirationDate { get; set; }
        [JsonProperty("serialized")]
        public bool Serialized { get; set; }




        /// <summary>
        /// The five user fields, LineItemQuantity and SerialsQtyMatchPickedQty have no JSON key
        /// set, so Newtonsoft matches them by property name.
        /// </summary>
        public string Userfield1 { get; set; }

        public string Userfield2 { get; set; }

        public string Userfield3 { get; set; }

        public string Userfield4 { get; set; }

        public string Userfield5 { get; set; }

        public double LineItemQuantity { get; set; }
        public bool SerialsQtyMatchPickedQty { get; set; } = false;

    }

    public class TransferOrderItemPick
    {
        [JsonProperty("transferorderitemid")]
        public int TransferOrderItemId { get; set; }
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
        /// Neither constructor sets these three flags, so they stay false until the caller assigns
        /// them.
        /// </summary>
        public bool Serialized { get; set; }
        public bool TrackLot { get; set; }
        public bool Perishable { get; set; }
    

   

        /// <summary>
        /// Starts a fresh pick for an allocation, copying its line, location, lot and expiry, with
        /// no serials and a quantity of 0. Location must not be null, because its Id is read.
        /// </summary>
        public TransferOrderItemPick(TransferOrderItemAllocation item)
        {
            TransferOrderItemId = item.TransferOrderItemId;
            LocationId = item.Location.Id;
            LotNumber = item.LotNumber;
            ExpirationDate = item.ExpirationDate;
            Serials = new List<string>();
            Quantity = 0;
        }
        /// <summary>
        /// Rebuilds a pick from a stored TransferOrderPick and keeps its quantity, but the serial
        /// list starts empty. For example, a stored pick of 3 comes back with Quantity 3 and no
        /// serials.
        /// </summary>
        public TransferOrderItemPick(TransferOrderPick item)
        {
            TransferOrderItemId = item.transferorderitemid;
            LocationId = item.locationid;
            LotNumber = item.lotnumber;
            ExpirationDate = item.expirationdate;
            Serials = new List<string>();
            Quantity = item.quantity;
        }
    }
}
