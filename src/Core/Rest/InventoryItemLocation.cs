/*
 * Tells how much of one item sits at one location. The location id and expiry stay as strings from
 * JSON, and ColorIndex has no JSON name.
 */
using Core.Data;
using Newtonsoft.Json;
using System.Security.Cryptography;

namespace Core.Rest
{
    public class InventoryItemLocation
    {
        [JsonProperty("imasterid")]
        public int IMasterId { get; set; }
        /// <summary>
        /// A string here, while the other location ids in these types are ints.
        /// </summary>
        [JsonProperty("locationid")]
        public string LocationId { get; set; }
        [JsonProperty("location")]
        public string Location { get; set; }
        [JsonProperty("quantity")]
        public int Quantity { get; set; }
        /// <summary>
        /// Kept as the raw text from "expirydate" with no parsing.
        /// </summary>
        [JsonProperty("expirydate")]
        public string ExpiryDate { get; set; }

        public int ColorIndex { get; set; }
    }
}
