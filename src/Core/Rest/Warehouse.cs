/*
 * Warehouse shapes from the JSON service. WarehouseMini reads the keys whid and whname.
 * WarehouseMiniNewRest maps id and name onto the same property names, and TransferOrderRequest
 * builds WarehouseMini from its flat fields.
 */
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Mvvm.ComponentModel;
using Core.Classes;
using Core.Data;
using Core.Rest;
using Core.Templates;
using Newtonsoft.Json;
using SQLite;
using System.Security.Policy;

namespace Core.Rest
{
    public class Warehouse
    {

    }

    public class WarehouseMini
    {
        [JsonProperty("whid")]
        public int WarehouseId { get; set; }
        [JsonProperty("whname")]
        public string WarehouseName { get; set; }
    }

    public class WarehouseMiniNewRest
    {
        [JsonProperty("id")]
        public int WarehouseId { get; set; }
        [JsonProperty("name")]
        public string WarehouseName { get; set; }
    }
}
