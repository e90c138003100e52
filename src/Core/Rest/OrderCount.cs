/*
 * Per-order quantity tallies (ordered, allocated, picked, shipped, drop-shipped and non-material),
 * read as doubles from lowercase JSON keys.
 */
using Newtonsoft.Json;

namespace Core.Rest;

public class OrderCount
{
    [JsonProperty("orderedcount")]
    public double OrderedCount { get; set; }
    [JsonProperty("allocatedcount")]
    public double AllocatedCount { get; set; }
    [JsonProperty("pickedcount")]
    public double PickedCount { get; set; }
    [JsonProperty("shippedcount")]
    public double ShippedCount { get; set; }
    [JsonProperty("dropshipcount")]
    public double DropShipCount { get; set; }
    [JsonProperty("nonmaterialcount")]
    public double NonMaterialCount { get; set; }
}
