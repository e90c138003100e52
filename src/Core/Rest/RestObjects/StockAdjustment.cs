/*
 * Holds one stock adjustment in JSON form: an item in a warehouse for a client, with a note and a
 * list of inventory lines.
 */
using Core.Data;
using Core.Rest;
using Newtonsoft.Json;

namespace Core.Rest
{
    public class StockAdjustment
    {
        [JsonProperty("itemId")]
        public int itemId { get; set; }
        [JsonProperty("itemSku")]
        public string itemSku { get; set; }
        [JsonProperty("warehouseId")]
        public int warehouseId { get; set; }
        [JsonProperty("warehouseName")]
        public string warehouseName { get; set; }
        [JsonProperty("clientId")]
        public int clientId { get; set; }
        [JsonProperty("clientName")]
        public string clientName { get; set; }
        [JsonProperty("note")]
        public string note { get; set; }
        [JsonProperty("inventory")]
        public List<InventoryItemNewRest> inventory { get; set; }

        /// <summary>
        /// Newtonsoft writes this under its own name because it has no JsonProperty. The recovery
        /// manager deletes the stored copy by this id once the server accepts it.
        /// </summary>
        public int offlinestockadjustmentid { get; set; }
        public StockAdjustment()
        {
            inventory = new List<InventoryItemNewRest>();
                
        }
    }

}
