/*
 * The camelCase JSON shape of a cycle count. CCList wraps a list of these under the "cycleCounts"
 * key. Unlike CycleCount, its dates stay as raw strings, and Progress and Accuracy are ints. Both
 * constructors create their lists up front. With Newtonsoft's default object creation handling the
 * existing list is filled in place, so an absent key leaves an empty list rather than null.
 */
using Newtonsoft.Json;

namespace Core.Rest
{
    public class CycleCountNewRest
    {
        [JsonProperty("id")]
        public int CycleCountId { get; set; }
        [JsonProperty("adjustment")]
        public bool Adjustment { get; set; }
        [JsonProperty("progress")]
        public int Progress { get; set; }
        [JsonProperty("accuracy")]
        public int Accuracy { get; set; }
        [JsonProperty("warehouse")]
        public WarehouseMiniNewRest Warehouse { get; set; }
        /// <summary>
        /// A raw string with no parsing; CompletedDate and ApprovedDate work the same way.
        /// </summary>
        [JsonProperty("createdDate")]
        public string CreatedDate { get; set; }
        /// <summary>
        /// The JSON key "createdBy" binds to the property spelled Creater.
        /// </summary>
        [JsonProperty("createdBy")]
        public UserMiniNewRest Creater { get; set; }
        [JsonProperty("claimedBy")]
        public UserMiniNewRest Claimer { get; set; }
        [JsonProperty("completed")]
        public bool Completed { get; set; }
        [JsonProperty("completedDate")]
        public string CompletedDate { get; set; }
        [JsonProperty("completedBy")]
        public UserMiniNewRest CompletedBy { get; set; }
        [JsonProperty("approved")]
        public bool Approved { get; set; }
        [JsonProperty("approvedBy")]
        public UserMiniNewRest ApprovedBy { get; set; }
        [JsonProperty("approvedDate")]
        public string ApprovedDate { get; set; }
        [JsonProperty("locations")]
        public List<LocationMiniNewRest> Locations { get; set; }

        /// <summary>
        /// Starting with an empty list lets callers Add locations without a null check.
        /// </summary>
        public CycleCountNewRest()
        {
            Locations = new List<LocationMiniNewRest>();
        }

        /// <summary>
        /// No JSON name is given, so Newtonsoft uses "ColorIndex" as written.
        /// </summary>
        public int ColorIndex { get; set; }
    }

    public class CCList
    {
        [JsonProperty("cycleCounts")]
        public List<CycleCountNewRest> CycleCounts { get; set; }

        /// <summary>
        /// An empty list here means an absent "cycleCounts" key deserializes to zero counts instead
        /// of null.
        /// </summary>
        public CCList()
        {
            CycleCounts = new List<CycleCountNewRest>();
        }
    }
}
