/*
 * An observable item line within a cycle count location. Most setters raise PropertyChanged for
 * bound views. Setting Found also rewrites FoundString, which shows "-" in place of a zero or
 * blank count for an item that is neither accounted for nor an anomaly. A CycleCountLocationCount
 * can build a line through the constructor, which also looks up item master text, or overwrite an
 * existing line's counted fields through UpdateFromOfflineCount. ItemMasterMini is a separate
 * compact id, SKU, UPC and description shape.
 */
using Core.Data;
using Newtonsoft.Json;
using SQLite;
using System;
using System.ComponentModel;

namespace Core.Rest
{
    public class ItemMaster : INotifyPropertyChanged
    {
        [JsonProperty("imasterid")]
        public int IMasterId
        {
            set
            {
                this.imasterid = value;
                OnPropertyChanged("IMasterId");
            }
            get
            {
                return this.imasterid;
            }
        }
        [JsonProperty("sku")]
        public string SKU
        {
            set
            {
                this.sku = value;
                OnPropertyChanged("SKU");
            }
            get
            {
                return this.sku;
            }
        }
        [JsonProperty("description")]
        public string Description
        {
            set
            {
                this.description = value;
                OnPropertyChanged("Description");
            }
            get
            {
                return this.description;
            }
        }
        [JsonProperty("uom")]
        public string UOM { get; set; }
        [JsonProperty("lotnumber")]
        public string LotNumber { get; set; }
        [JsonProperty("expirationdate")]
        public DateTime? ExpirationDate { get; set; }
        [JsonProperty("serial")]
        public string Serial { get; set; }
        /// <summary>
        /// Raises "Expected" on each set; there is no equality check.
        /// </summary>
        [JsonProperty("expected")]
        public int Expected
        {
            set
            {
                this.expected = value;
                OnPropertyChanged("Expected");
            }
            get
            {
                return this.expected;
            }
        }

        [JsonProperty("found")]
        public int Found
        {
            set
            {
                this.found = value;
                // FoundString is recomputed from the current AccountedForInCycleCount and Anomaly.
                // Set those first, because changing them later does not refresh FoundString.
                this.FoundString = value.ToString();
                OnPropertyChanged("Found");
            }
            get
            {
                return this.found;
            }
        }

        public string FoundString 
        {
            set
            {
                // Dash rule. With AccountedForInCycleCount false and Anomaly 0, the values "0",
                // null, "" and "-" become "-". Other text, or any line that is accounted for or
                // flagged, keeps the value as given. For example, Found = 0 on a fresh line shows
                // "-", the same line after AccountedForInCycleCount = true shows "0", and Found =
                // 3 shows "3" either way.
                if (!this.AccountedForInCycleCount && this.Anomaly == 0 && 
                    (value == "0" || String.IsNullOrEmpty(value) || value == "-"))
                {
                    this.foundString = "-";
                }
                else
                {
                    this.foundString = value;
                }
                OnPropertyChanged("FoundString");
            }
            get
            {
                return this.foundString;
            }
        }

        /// <summary>
        /// Damaged and Anomaly are plain auto-properties and raise no change event.
        /// </summary>
        [JsonProperty("damaged")]
        public int Damaged { get; set; }

        [JsonProperty("anomaly")]
        public int Anomaly { get; set; }
        /// <summary>
        /// Has no JSON name, so Newtonsoft uses "Unexpected".
        /// </summary>
        public int Unexpected{ set
            {
                this.unexpected = value;
                OnPropertyChanged("Unexpected");
            }
            get
            {
                return this.unexpected;
            }
        }

        public int ColorIndex { get; set; }

        /// <summary>
        /// Setting this raises only its own event; FoundString stays as it was until Found is set
        /// again.
        /// </summary>
        public bool AccountedForInCycleCount
        {
            set
            {
                this.accountedForInCycleCount = value;
                OnPropertyChanged("AccountedForInCycleCount");
            }
            get
            {
                return this.accountedForInCycleCount;
            }
        }

        public int LocationId { get; set; }

        /// <summary>
        /// These initial values match the dash rule: a new line has found 0 and shows "-".
        /// </summary>
        private int found = 0;
        private string foundString = "-";
        private int imasterid = 0;
        private int expected = 0;
        private string description = "";
        private string sku = "";
        private int unexpected = 0;
        private bool accountedForInCycleCount = false;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public ItemMaster()
	    {
        }

        /// <summary>
        /// A null count leaves every field at its initial value. Otherwise the line is marked as
        /// accounted for before Found is set, so a found of 0 shows "0" and not "-".
        /// </summary>
        public ItemMaster(CycleCountLocationCount count)
        {
            if (count != null)
            {
                // The lookup result may be null; UOM, Description and SKU then fall back to "".
                Core.Data.ItemMaster itemMaster = ItemMasterDataAccess.GetItemMasterById(count.imasterid);
                // Written to the field directly, so no IMasterId event fires here.
                this.imasterid = count.imasterid;
                this.AccountedForInCycleCount = true;
                // The casts truncate double counts; a found of 2.7 becomes 2. Expected and Damaged
                // are cast the same way.
                this.Found = (int)count.found;
                this.Damaged = (int)count.damaged;
                this.LotNumber = count.lotnumber;
                this.ExpirationDate = count.expirationdate;
                this.Serial = count.serial;
                this.AccountedForInCycleCount = true;
                this.UOM = itemMaster?.imasteruom ?? "";
                this.Description = itemMaster?.imasterdesc ?? "";
                this.SKU = itemMaster?.imastersku ?? "";
                this.LocationId = count.locationid;
                this.Expected = (int)count.expected;
            }
        }

        /// <summary>
        /// Overwrites only lot, expiry, serial, found and damaged; the id, expected and text fields
        /// stay. A null count changes nothing. Found goes through its setter, so FoundString
        /// follows the line's current AccountedForInCycleCount and Anomaly.
        /// </summary>
        public void UpdateFromOfflineCount(CycleCountLocationCount count)
        {
            if (count != null)
            {
                this.LotNumber = count.lotnumber;
                this.ExpirationDate = count.expirationdate;
                this.Serial = count.serial;
                this.Found = (int)count.found;
                this.Damaged = (int)count.damaged;
            }
        }
    }

    /// <summary>
    /// A compact item shape with UPC, bound by lowercase keys.
    /// </summary>
    public class ItemMasterMini
    {
        [JsonProperty("imasterid")]
        public int IMasterId { get; set; }
        [JsonProperty("sku")]
        public string SKU { get; set; }
        [JsonProperty("upc")]
        public string UPC { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
