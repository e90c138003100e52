/*
 * One stock line to adjust or move between locations, as read from lowercase JSON. Ids stay as
 * strings. Setting the expiry text also parses it into ExpiryDate, so the two stay in step
 * whenever the string is set.
 */
using Newtonsoft.Json;
using System;

namespace Core.Rest
{
    public class InventoryStockAdjustItem
    {
        [JsonProperty("invitemid")]
        public int InvItemId { get; set; }
        [JsonProperty("imasterid")]
        public int IMasterId { get; set; }
        /// <summary>
        /// The location ids are strings in this shape.
        /// </summary>
        [JsonProperty("invlocationid")]
        public string LocationId { get; set; }
        [JsonProperty("targetlocationid")]
        public string TargetLocationId { get; set; }
        [JsonProperty("locationname")]
        public string Location { get; set; }
        /// <summary>
        /// The JSON key "instock" binds to the property named Expected.
        /// </summary>
        [JsonProperty("instock")]
        public int Expected { get; set; }
        [JsonProperty("lotnumber")]
        public string LotNumber { get; set; }
        /// <summary>
        /// Setting the text also sets ExpiryDate. Null, "" or any text containing "0000-00-00"
        /// gives DateTime.MinValue. Any other text goes through DateTime.Parse with the current
        /// culture, and unparseable text throws FormatException out of this setter during
        /// deserialization.
        /// </summary>
        [JsonProperty("expirydate")]
        public string DateTimeString
        {
            get
            {
                return this.dateTimeStr;
            }
            set
            {
                this.dateTimeStr = value;
                this.ExpiryDate = string.IsNullOrEmpty(this.dateTimeStr) || this.dateTimeStr.Contains("0000-00-00") ? DateTime.MinValue : DateTime.Parse(this.dateTimeStr);
            }
        }
        /// <summary>
        /// Has no JSON name, so it is also written as "ExpiryDate". Setting it directly leaves
        /// DateTimeString unchanged.
        /// </summary>
        public DateTime ExpiryDate { get; set; }
        [JsonProperty("serialized")]
        public bool Serialized { get; set; }
        [JsonProperty("serialno")]
        public string SerialNo { get; set; }
        [JsonProperty("clientid")]
        public string ClientId { get; set; }
        [JsonProperty("clientname")]
        public string ClientName { get; set; }

        public int OfflineInvItemId { get; set; }

        /// <summary>
        /// Starts as "", so the getter returns "" before any set; ExpiryDate starts at
        /// default(DateTime), the same value the setter uses for blank text.
        /// </summary>
        private string dateTimeStr = "";
    }
}
