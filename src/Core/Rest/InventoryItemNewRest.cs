/*
 * One location's found and damaged counts for an item, with serial, lot and expiry, bound from
 * camelCase JSON keys.
 */
using Newtonsoft.Json;

namespace Core.Rest
{
    public class InventoryItemNewRest
    {
        [JsonProperty("locationid")]
        public int locationId { get; set; }
        [JsonProperty("locationName")]
        public string locationName { get; set; }
        [JsonProperty("found")]
        public int found { get; set; }
        [JsonProperty("damaged")]
        public int damaged { get; set; }
        [JsonProperty("serialNumber")]
        public string serialNumber { get; set; }
        [JsonProperty("lotNumber")]
        public string lotNumber { get; set; }
        /// <summary>
        /// Non-nullable, so a missing "expirationDate" key leaves default(DateTime), which is
        /// DateTime.MinValue.
        /// </summary>
        [JsonProperty("expirationDate")]
        public DateTime expirationDate { get; set; }
    }
}
