/*
 * An id and name pair for a location, bound from the keys "id" and "name".
 */
using Newtonsoft.Json;

namespace Core.Rest;

public class Location
{
    [JsonProperty("id")]
    public int Id { get; set; }
    [JsonProperty("name")]
    public string Name { get; set; }
}
