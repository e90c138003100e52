/*
 * One location's state within a camelCase cycle count. It holds the nested location, an integer
 * accuracy, and completion and approval data whose dates stay as raw strings.
 */
using Newtonsoft.Json;

namespace Core.Rest
{
    public class LocationMiniNewRest
    {
        /// <summary>
        /// This Id sits beside the nested Location's own Id; the two come from separate JSON
        /// values.
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("location")]
        public LocationMini Location { get; set; }
        [JsonProperty("accuracy")]
        public int Accuracy { get; set; }
        [JsonProperty("completed")]
        public bool Completed { get; set; }
        /// <summary>
        /// A raw string with no parsing; ApprovedDate works the same way.
        /// </summary>
        [JsonProperty("completedDate")]
        public string CompletedDate { get; set; }
        [JsonProperty("completedBy")]
        public UserMiniNewRest CompletedBy { get; set; }
        [JsonProperty("approved")]
        public bool Approved { get; set; }
        [JsonProperty("approvedDate")]
        public string ApprovedDate { get; set; }
        [JsonProperty("approvedBy")]
        public UserMiniNewRest ApprovedBy { get; set; }
    }
}
