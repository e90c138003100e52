/*
 * Maps serial-number records from JSON. Serial describes one serial with its company, item,
 * warehouse, location and reservations, and AvailableSerials groups a list of them under one item
 * master id and location id.
 */
using Core.Data;
using Core.Rest;
using Newtonsoft.Json;

namespace Core.Rest
{
    public class Serial
    {
        [JsonProperty("serialid")]
        public int SerialId { get; set; }
        [JsonProperty("serialno")]
        public string SerialNumber { get; set; }
       [JsonProperty("company")]
        public CompanyMini Company { get; set; }
        [JsonProperty("item")]
        public ItemMasterMini Item { get; set; }
        [JsonProperty("warehouse")]
        public WarehouseMini Warehouse { get; set; }
        [JsonProperty("location")]
        public LocationMini Location { get; set; }
        [JsonProperty("clientid")]
        public int ClientId { get; set; }
        /// <summary>
        /// These reservation ids are plain ints, so they stay 0 when the JSON leaves them out.
        /// </summary>
        [JsonProperty("reservefororderid")]
        public int ReserveForOrderId { get; set; }
        [JsonProperty("reservefortransferid")]
        public int ReserveForTransferId { get; set; }
    }
    public class AvailableSerials
    {
        [JsonProperty("imasterid")]
        public int ItemMasterId { get; set; }
        [JsonProperty("locationid")]
        public int LocationId { get; set; }
        [JsonProperty("serials")]
        public List<Serial> Serials { get; set; }

    }
}
