/*
 * A single integer count returned under the key "count".
 */
using Newtonsoft.Json;

namespace Core.Rest;

public class RestCount
{
    [JsonProperty("count")]
    public int Count { get; set; }
}
