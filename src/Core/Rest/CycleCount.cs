/*
 * The JSON shape of one cycle count, bound through Newtonsoft property names. It carries the
 * company, the warehouse, each user who took part (creator, counter, claimer, completer,
 * approver), the start, completion and approval timestamps, the accuracy, location tallies and the
 * nested per-location lists. The last four properties have no JsonProperty attribute, so
 * Newtonsoft uses their C# names for them.
 */
using Core.Data;
using Newtonsoft.Json;

namespace Core.Rest;

public class CycleCount
{
    [JsonProperty("cyclecountid")]
    public int CycleCountId { get; set; }
    [JsonProperty("company")]
    public CompanyMini Company { get; set; }
    [JsonProperty("warehouse")]
    public WarehouseMini Warehouse { get; set; }
    [JsonProperty("user")]
    public UserMini User { get; set; }
    [JsonProperty("counter")]
    public UserMini Counter { get; set; }
    [JsonProperty("claimed")]
    public bool Claimed { get; set; }
    [JsonProperty("claimer")]
    public UserMini Claimer { get; set; }
    /// <summary>
    /// Nullable, so it stays null when the JSON has no value; the same holds for CompletedDate and
    /// ApprovedDate.
    /// </summary>
    [JsonProperty("datestarted")]
    public DateTime? DateStarted { get; set; }
    [JsonProperty("inprogress")]
    public bool InProgress { get; set; }
    [JsonProperty("completed")]
    public bool Completed { get; set; }
    [JsonProperty("completedby")]
    public UserMini CompletedBy { get; set; }
    [JsonProperty("completeddate")]
    public DateTime? CompletedDate { get; set; }
    [JsonProperty("approved")]
    public bool Approved { get; set; }
    [JsonProperty("approvedby")]
    public UserMini ApprovedBy { get; set; }
    [JsonProperty("approveddate")]
    public DateTime? ApprovedDate { get; set; }
    [JsonProperty("accuracy")]
    public double Accuracy { get; set; }
    [JsonProperty("locationcount")]
    public int LocationCount { get; set; }
    [JsonProperty("completedlocationcount")]
    public int CompletedLocationCount { get; set; }
    /// <summary>
    /// The JSON key "locations" fills this list of CycleCountLocation; each entry holds its own
    /// items.
    /// </summary>
    [JsonProperty("locations")]
    public List<CycleCountLocation> CycleCountLocations { get; set; }

    /// <summary>
    /// From here down there are no explicit JSON names, so Newtonsoft reads and writes these under
    /// their property names.
    /// </summary>
    public int ColorIndex { get; set; }
    public string LocationListString { get; set; }
    public bool MadeOffline { get; set; }
    public int OfflineCycleCountId { get; set; }
}
