/*
 * One stock record for an item at a location, as read from JSON. The top-level fields repeat item
 * data flatly. The nested Item object carries the same data with the category as an id/name pair,
 * and Location is also an id/name pair. InStock and Children raise PropertyChanged so bound views
 * refresh. The SQLite Ignore attribute keeps ColorIndex, ItemMaster and Children out of sqlite-net
 * table mapping; it has no effect on JSON.
 */
using Core.Views.Elements.DataLists.Cells;
using Newtonsoft.Json;
using SQLite;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Core.Data;

namespace Core.Rest
{
    public class InventoryItem : INotifyPropertyChanged
    {
        [JsonProperty("item")]
        public InvItemForBetaRestObject Item { get; set; }
        [JsonProperty("imasterid")]
        public int IMasterId { get; set; }
        [JsonProperty("sku")]
        public string SKU { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("category")]
        public string Category { get; set; }
        [JsonProperty("uom")]
        public string UOM { get; set; }
        [JsonProperty("userfield1")]
        public string Userfield1 { get; set; }
        [JsonProperty("userfield2")]
        public string Userfield2 { get; set; }
        [JsonProperty("userfield3")]
        public string Userfield3 { get; set; }
        [JsonProperty("userfield4")]
        public string Userfield4 { get; set; }
        [JsonProperty("userfield5")]
        public string Userfield5 { get; set; }
        /// <summary>
        /// The only userfield typed as a nullable DateTime; the others are strings.
        /// </summary>
        [JsonProperty("userfield6")]
        public DateTime? Userfield6 { get; set; }
        /// <summary>
        /// An id/name pair, kept apart from the numeric LocationId bound from "locationid".
        /// </summary>
        [JsonProperty("location")]
        public IdNameForInvBetaRestObject Location { get; set; }
        [JsonProperty("locationid")]
        public int LocationId { get; set; }
        [JsonProperty("targetlocationid")]
        public int TargetLocationId { get; set; }
        [JsonProperty("expirationdate")]
        public DateTime? ExpirationDate { get; set; }
        [JsonProperty("lotnumber")]
        public string LotNumber { get; set; }
        [JsonProperty("reorderlevel")]
        public double ReorderLevel { get; set; }

        /// <summary>
        /// Notifies on every set, even when the value is unchanged, so each JSON load of "instock"
        /// fires a change event.
        /// </summary>
        [JsonProperty("instock")]
        public double InStock
        {
            get
            {
                return inStock;
            }
            set
            {
                inStock = value;
                OnPropertyChanged("InStock");
            }
        }

        [JsonProperty("allocated")]
        public double Allocated { get; set; }
        [JsonProperty("onorder")]
        public double OnOrder { get; set; }
        [JsonProperty("parlevel")]
        public double ParLevel { get; set; }
        /// <summary>
        /// The JSON key "serialno" binds to Serial.
        /// </summary>
        [JsonProperty("serialno")]
        public string Serial { get; set; }
        [JsonProperty("warehouseid")]
        public int WarehouseId { get; set; }
        /// <summary>
        /// Backing field for InStock; it starts at 0 until "instock" is read or set.
        /// </summary>
        private double inStock;

        /// <summary>
        /// The JSON key "imasterupc" binds to UPC.
        /// </summary>
        [JsonProperty("imasterupc")]
        public string UPC { get; set; }

        /// <summary>
        /// Ignore excludes the property from sqlite-net table mapping only; Newtonsoft still reads
        /// and writes it.
        /// </summary>
        [Ignore]
        public int ColorIndex { get; set; }
        /// <summary>
        /// Fully qualified so it names the Core.Data type and not Core.Rest.ItemMaster in this
        /// namespace.
        /// </summary>
        [Ignore]
        public Core.Data.ItemMaster ItemMaster { get; set; }

        /// <summary>
        /// Backing list for Children; it is null until something assigns a collection.
        /// </summary>
        private ObservableCollection<StockAdjustItem> saiList;

        [Ignore]
        public ObservableCollection<StockAdjustItem> Children
        {
            get
            {
                return saiList;
            }
            set
            {
                saiList = value;
                OnPropertyChanged("Children");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when at least one handler is subscribed; with none it does
        /// nothing.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// The item shape nested under "item", with the category as an id/name pair.
    /// </summary>
    public class InvItemForBetaRestObject
    {
        [JsonProperty("imasterid")]
        public int IMasterId { get; set; }
        [JsonProperty("sku")]
        public string SKU { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("category")]
        public IdNameForInvBetaRestObject Category { get; set; }
        [JsonProperty("uom")]
        public string UOM { get; set; }
        [JsonProperty("userfield1")]
        public string Userfield1 { get; set; }
        [JsonProperty("userfield2")]
        public string Userfield2 { get; set; }
        [JsonProperty("userfield3")]
        public string Userfield3 { get; set; }
        [JsonProperty("userfield4")]
        public string Userfield4 { get; set; }
        [JsonProperty("userfield5")]
        public string Userfield5 { get; set; }
        [JsonProperty("userfield6")]
        public DateTime? Userfield6 { get; set; }
    }

    /// <summary>
    /// A generic id/name pair, used here for both the category and the location.
    /// </summary>
    public class IdNameForInvBetaRestObject
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
    }

    public class LocationForInvBetaRestObject
    {

    }
}
