/*
 * One location inside a cycle count. It links to its parent through CycleCountId, has a completed
 * flag, and lists the items expected there; the Offline ids and ColorIndex have no explicit JSON
 * names.
 */
using Core.Data;
using Newtonsoft.Json;
using SQLite;

namespace Core.Rest;

public class CycleCountLocation
{
    [JsonProperty("cyclecountlocationid")]
    public int CycleCountLocationId { get; set; }
    [JsonProperty("cyclecountid")]
    public int CycleCountId { get; set; }
    [JsonProperty("completed")]
    public bool Completed { get; set; }
    [JsonProperty("location")]
    public LocationMini Location { get; set; }
    /// <summary>
    /// ItemMaster resolves to Core.Rest.ItemMaster, the observable type, because the enclosing
    /// namespace is searched before the Core.Data using directive.
    /// </summary>
    [JsonProperty("items")]
    public List<ItemMaster> Items { get; set; }

    public int OfflineCycleCountId { get; set; }
    public int OfflineCycleCountLocationId { get; set; }
    public int ColorIndex { get; set; }
}
